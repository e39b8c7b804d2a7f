/*
 * Builds read-only CMS content objects from DAM metadata DTOs. The constructor resolves the
 * "obnetro-assets" provider's entry point once, and every created item uses it as its parent.
 * ConvertToObnetroMediaAsset chooses a content type through GetMappingType, creates an instance
 * with the content factory, and copies identity, timestamps, publish window and file data. It then
 * derives BaseUrl from the configured brand URL and calls MapTypeSpecificProperties before
 * freezing the object. ConvertToObnetroAssetFolder does the same for categories and gets its
 * identity from the identity mapping service. The public methods are virtual, so a subclass can
 * change any mapping step.
 */
using System;
using EPiServer;
using EPiServer.Construction;
using EPiServer.Construction.Internal;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.DataAbstraction.Internal;
using Microsoft.Extensions.Options;
using Obnetro.Optimizely.ApiClient.Models;
using Obnetro.Optimizely.DamConnector.Content.Metadata;
using Obnetro.Optimizely.DamConnector.Settings;

namespace Obnetro.Optimizely.DamConnector.Content;

public class ObnetroContentAdapter : IObnetroContentAdapter
{
    /// <summary>
    /// Written to both CreatedBy and ChangedBy on every item this adapter produces.
    /// </summary>
    private const string CreatedBy = "Obnetro DAM Connector";
    private readonly IdentityMappingService _identityService;
    private readonly ContentTypeRepository _contentTypeRepository;
    private readonly ContentFactory _contentFactory;
    private readonly ObnetroOptions _options;
    private readonly IContent _obnetroEntryPoint;

    public ObnetroContentAdapter(IdentityMappingService identityService, ContentTypeRepository contentTypeRepository, ContentFactory contentFactory, IContentLoader contentLoader, IContentProviderManager providerManager, IOptions<ObnetroOptions> options)
    {
        _identityService = identityService;
        _contentTypeRepository = contentTypeRepository;
        _contentFactory = contentFactory;
        var provider = providerManager.GetProvider("obnetro-assets");
        _options = options.Value;
        // Loaded once per adapter instance and reused as Parent in every BuildingContext below.
        _obnetroEntryPoint = contentLoader.Get<IContent>(provider.EntryPoint);
    }

    /// <inheritdoc />
    public virtual Type GetMappingType(ObnetroAssetMetadataDto metadataDto)
    {
        // The generic media type is the fallback. The match is exact and case-sensitive, so a
        // FormatType of "Image" maps to ObnetroMediaAsset, not ObnetroImageAsset.
        var mappingType = typeof(ObnetroMediaAsset);
        if (metadataDto.FileProperties.FormatType == "image")
        {
            mappingType = typeof(ObnetroImageAsset);
        }
        else if (metadataDto.FileProperties.FormatType == "video")
        {
            mappingType = typeof(ObnetroVideoAsset);
        }

        return mappingType;
    }

    /// <inheritdoc />
    public virtual void MapTypeSpecificProperties(ObnetroAssetMetadataDto metadataDto, ObnetroMediaAsset obnetroMedia)
    {
        // The two checks are independent type tests. A missing properties block leaves each
        // dimension at 0 instead of failing.
        if (obnetroMedia is ObnetroImageAsset imageAsset)
        {
            imageAsset.Width = metadataDto.FileProperties.ImageProperties?.Width ?? 0;
            imageAsset.Height = metadataDto.FileProperties.ImageProperties?.Height ?? 0;
            imageAsset.AspectRatio = metadataDto.FileProperties.ImageProperties?.AspectRatio ?? 0;
        }

        if (obnetroMedia is ObnetroVideoAsset vidAsset)
        {
            vidAsset.Width = metadataDto.FileProperties.VideoProperties?.Width ?? 0;
            vidAsset.Height = metadataDto.FileProperties.VideoProperties?.Height ?? 0;
            vidAsset.AspectRatio = metadataDto.FileProperties.VideoProperties?.AspectRatio ?? 0;
            vidAsset.Duration= metadataDto.FileProperties.VideoProperties?.Duration ?? 0;
        }
    }

    /// <inheritdoc />
    public virtual ObnetroMediaAsset ConvertToObnetroMediaAsset(ObnetroAssetMetadataDto assetMetadataDto, MappedIdentity mappedIdentity)
    {
        // Create content instance from type
        var contentType = _contentTypeRepository.Load(GetMappingType(assetMetadataDto));
        var buildingContext = new BuildingContext(contentType) { Parent = _obnetroEntryPoint };
        var newContent = _contentFactory.CreateContent(contentType, buildingContext);

        // Set content properties to the mapped properties
        var obnetroContent = newContent as ObnetroMediaAsset;
        // Reached when the type chosen by GetMappingType does not produce an ObnetroMediaAsset,
        // for example when an override returns an unrelated type.
        if (obnetroContent == null)
        {
            throw new InvalidCastException($"Unable to cast type {newContent.GetType()} to {typeof(ObnetroMediaAsset)}");
        }

        // Identity comes from the mapped identity, so the same DAM asset keeps the same reference
        // and GUID each time it is converted.
        obnetroContent.ContentLink = mappedIdentity.ContentLink;
        obnetroContent.ContentGuid = mappedIdentity.ContentGuid;
        obnetroContent.Name = assetMetadataDto.Filename;
        obnetroContent.Created = assetMetadataDto.Created;
        obnetroContent.CreatedBy = CreatedBy;
        obnetroContent.Changed = assetMetadataDto.LastUpdated;
        obnetroContent.ChangedBy = CreatedBy;
        // Saved is the local time of this conversion, not a value from the DAM.
        obnetroContent.Saved = DateTime.Now;
        obnetroContent.IsPendingPublish = false;
        obnetroContent.StopPublish = assetMetadataDto.ExpirationDate;
        obnetroContent.StartPublish = assetMetadataDto.ReleaseDate;
        // A release date later than now gives DelayedPublish. Otherwise the item is Published,
        // including when there is no release date. For example, a ReleaseDate of tomorrow gives
        // DelayedPublish. The expiration date does not affect Status.
        if (obnetroContent.StartPublish.HasValue && obnetroContent.StartPublish.Value > DateTime.Now)
        {
            obnetroContent.Status = VersionStatus.DelayedPublish;
        }
        else
        {
            obnetroContent.Status = VersionStatus.Published;
        }

        obnetroContent.ThumbnailUrl = assetMetadataDto.ThumbnailLink;
        obnetroContent.DownloadUrl = assetMetadataDto.DownloadLink;
        obnetroContent.ObnetroInternalId = assetMetadataDto.Id;
        obnetroContent.ObnetroExternalId = assetMetadataDto.ExternalId;
        obnetroContent.Format = assetMetadataDto.FileProperties.Format;
        obnetroContent.FormatType = assetMetadataDto.FileProperties.FormatType;
        obnetroContent.Size = assetMetadataDto.FileProperties.Size;
        // Trimming the trailing slash keeps the joined path to a single separator.
        var obnetroBrandUrl = _options.BrandUrl.TrimEnd('/');

        // This comparison ignores case. Image URLs use the format segment, while every other type
        // uses "original". The whole string is lowercased, so external id "AB1", format "jpg" and
        // name "Photo.JPG" give ".../content/ab1/jpg/photo.jpg". new Uri throws if the result is
        // not a valid absolute URI.
        if (obnetroContent.FormatType.Equals("image", StringComparison.InvariantCultureIgnoreCase))
        {
            obnetroContent.BaseUrl = new Uri($"{obnetroBrandUrl}/content/{obnetroContent.ObnetroExternalId}/{obnetroContent.Format}/{obnetroContent.Name}".ToLowerInvariant());
        }
        else
        {
            obnetroContent.BaseUrl = new Uri($"{obnetroBrandUrl}/content/{obnetroContent.ObnetroExternalId}/original/{obnetroContent.Name}".ToLowerInvariant());
        }

        // This runs after the common fields and before ResetModified, so its assignments are also
        // cleared from the modified state.
        MapTypeSpecificProperties(assetMetadataDto, obnetroContent);

        // The item is marked unchanged and then frozen. Any later edit needs a writable clone.
        obnetroContent.ResetModified();
        obnetroContent.MakeReadOnly();
        return obnetroContent;
    }

    /// <inheritdoc />
    public virtual ObnetroAssetFolder ConvertToObnetroAssetFolder(ObnetroCategoryMetadataDto categoryMetadataDto)
    {
        var contentType = _contentTypeRepository.Load(typeof(ObnetroAssetFolder));
        var buildingContext = new BuildingContext(contentType) { Parent = _obnetroEntryPoint };
        var newContent = _contentFactory.CreateContent(contentType, buildingContext) as ObnetroAssetFolder;

        // The external id is built from the provider name and the category Id. Passing true
        // creates the mapping if it is missing, so each category gets a stable ContentLink and
        // ContentGuid.
        var externalId = MappedIdentity.ConstructExternalIdentifier("obnetro-assets", categoryMetadataDto.Id);
        var mappedIdentity = _identityService.Get(externalId, true);

        // Set content properties to the mapped properties
        newContent.ContentLink = mappedIdentity.ContentLink;
        newContent.ContentGuid = mappedIdentity.ContentGuid;
        newContent.Name = categoryMetadataDto.Name;
        newContent.Parts = categoryMetadataDto.Parts;
        // Created is set one minute before the conversion time, and Changed and Saved copy it. All
        // three are recomputed on every conversion.
        newContent.Created = DateTime.Now.AddMinutes(-1);
        newContent.CreatedBy = CreatedBy;
        newContent.Changed = newContent.Created;
        newContent.ChangedBy = CreatedBy;
        newContent.Saved = newContent.Created;

        newContent.ResetModified();
        newContent.MakeReadOnly();
        return newContent;
    }
}
