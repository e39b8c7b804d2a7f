/*
 * Extends the Obnetro media content type with video dimensions and duration, and implements
 * IContentVideo. Like its base type, it is hidden from edit mode and admin views.
 */
using System.ComponentModel.DataAnnotations;
using EPiServer.Core;
using EPiServer.DataAnnotations;

namespace Obnetro.Optimizely.DamConnector.Content
{
    /// <summary>
    /// Its own GUID makes this a content type separate from ObnetroMediaAsset.
    /// </summary>
    [ContentType(
        GUID = "2F519795-1B9B-4655-91F3-1CD93B921A08",
        DisplayName = "Obnetro Video Asset",
        Description = "Used by the Obnetro DAM integration, cannot be edited",
        AvailableInEditMode = false)]
    [AdministrationSettings(Visible = false, CodeOnly = true)]
    public class ObnetroVideoAsset : ObnetroMediaAsset, IContentVideo
    {
        /// <summary>
        /// Orders 40 to 70 continue after the base type's Format (10), Format Type (20) and Size
        /// (30) in the File Properties group.
        /// </summary>
        [Display(Name = "Width", GroupName = "File Properties", Order = 40)]
        public virtual double Width { get; set; }

        [Display(Name = "Height", GroupName = "File Properties", Order = 50)]
        public virtual double Height { get; set; }

        [Display(Name = "Aspect Ratio", GroupName = "File Properties", Order = 60)]
        public virtual double AspectRatio { get; set; }

        [Display(Name = "Duration", GroupName = "File Properties", Order = 70)]
        public virtual double Duration { get; set; }
    }
}
