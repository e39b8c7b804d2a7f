/*
 * Defines two hidden, code-only content types for the DAM folder tree: an asset folder that
 * carries a list of path parts, and a root folder. Neither is implicitly exported. Both base
 * equality and hash codes on ContentLink alone, so two instances loaded separately for the same
 * reference compare equal in lists and hash sets.
 */
using System.Collections.Generic;
using EPiServer.Core;
using EPiServer.DataAnnotations;
using Obnetro.Optimizely.DamConnector.Content.Metadata;

namespace Obnetro.Optimizely.DamConnector.Content;

[ContentType(GUID = "5845DB0C-0E02-4F4A-B06B-1E314D98BFDA", DisplayName = "Obnetro Asset Folder", GroupName = "Obnetro", Description = "Used by the Obnetro DAM integration, cannot be edited", AvailableInEditMode = false)]
[AdministrationSettings(Visible = false, CodeOnly = true)]
public class ObnetroAssetFolder : BasicContent
{
    /// <summary>
    /// Parts is excluded from the content model, so it lives only on the in-memory instance; the
    /// asset queries read it to narrow DAM lookups to this folder.
    /// </summary>
    [Ignore]
    public IList<string> Parts { get; set; }

    protected override bool ShouldBeImplicitlyExported => false;

    // We need to implement these two so the list implementation doesn't break
    public override bool Equals(object? obj)
    {
        if (obj is not ObnetroAssetFolder other)
        {
            return false;
        }

        // Only the reference is compared, so folders with different Name or Parts but the same
        // ContentLink are equal.
        return other.ContentLink.Equals(ContentLink);
    }

    public override int GetHashCode()
    {
        // The hash comes from the same field as Equals, keeping equal folders in the same hash
        // bucket.
        return ContentLink.GetHashCode();
    }
}

[ContentType(GUID = "52ABCD70-B4D1-44CC-9217-703279357DC4", DisplayName = "Obnetro Asset Root Folder", GroupName = "Obnetro", Description = "Used by the Obnetro DAM integration, cannot be edited", AvailableInEditMode = false)]
[AdministrationSettings(Visible = false, CodeOnly = true)]
internal class ObnetroAssetRootFolder : BasicContent
{
    protected override bool ShouldBeImplicitlyExported => false;

    // We need to implement these two so the list implementation doesn't break
    public override bool Equals(object? obj)
    {
        if (obj is not ObnetroAssetRootFolder other)
        {
            return false;
        }

        return other.ContentLink.Equals(ContentLink);
    }

    public override int GetHashCode()
    {
        return ContentLink.GetHashCode();
    }
    
}
