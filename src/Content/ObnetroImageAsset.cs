/*
 * Image variant of the DAM media content type, hidden from edit mode and admin and implementing
 * IContentImage. The content adapter fills Width, Height and AspectRatio, which appear in the
 * "File Properties" group at orders 40 to 60. Each defaults to 0 when the metadata has no image
 * properties.
 */
using System.ComponentModel.DataAnnotations;
using EPiServer.Core;
using EPiServer.DataAnnotations;

namespace Obnetro.Optimizely.DamConnector.Content;

[ContentType(GUID = "0E643B6C-6443-4E58-A7C3-E435E558F9EF", DisplayName = "Obnetro Image Asset", Description = "Used by the Obnetro DAM integration, cannot be edited", AvailableInEditMode = false)]
[AdministrationSettings(Visible = false, CodeOnly = true)]
public class ObnetroImageAsset : ObnetroMediaAsset, IContentImage
{
    [Display(
        Name = "Width",
        GroupName = "File Properties",
        Order = 40)]
    public virtual double Width { get; set; }

    [Display(
        Name = "Height",
        GroupName = "File Properties",
        Order = 50)]
    public virtual double Height { get; set; }

    [Display(
        Name = "Aspect Ratio",
        GroupName = "File Properties",
        Order = 60)]
    public virtual double AspectRatio { get; set; }
}
