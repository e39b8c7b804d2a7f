/*
 * Defines the read-only media content type that ObnetroProvider.LoadContent returns for Obnetro
 * assets, built by the content adapter from stored asset metadata. The type is hidden from edit
 * mode and from admin views. Equality and hashing rest only on ContentLink. The versioning and
 * media members are plain properties with no logic behind them.
 */
using System;
using System.ComponentModel.DataAnnotations;
using EPiServer.Core;
using EPiServer.DataAnnotations;
using EPiServer.Framework.Blobs;

namespace Obnetro.Optimizely.DamConnector.Content
{
    /// <summary>
    /// The GUID ties this class to its stored content type, so changing it yields a different type.
    /// AvailableInEditMode false keeps editors from creating items of this type.
    /// </summary>
    [ContentType(
        GUID = "8C65C6F2-8049-4958-9D00-3342A8591242",
        DisplayName = "Obnetro Media Asset",
        GroupName = "Obnetro",
        Description = "Used by the Obnetro DAM integration, cannot be edited",
        AvailableInEditMode = false)]
    [AdministrationSettings(Visible = false, CodeOnly = true)]
    public class ObnetroMediaAsset
        : BasicContent, IVersionable, IContentMedia
    {
        [UIHint("textarea")]
        [Display(Name = "Thumbnail Url", GroupName = "Advanced", Order = 40)]
        internal virtual string ThumbnailUrl { get; set; }

        [UIHint("textarea")]
        [Display(Name = "Download Url", GroupName = "Advanced", Order = 50)]
        internal virtual string DownloadUrl { get; set; }

        /// <summary>
        /// Negative Order values place the two Obnetro ids ahead of the other Advanced fields,
        /// which use 40 and 50.
        /// </summary>
        [UIHint("obnetro-string")]
        [Display(Name = "Obnetro Internal Id", GroupName = "Advanced", Order = -100)]
        public virtual string ObnetroInternalId { get; set; }

        [UIHint("obnetro-string")]
        [Display(Name = "Obnetro External Id", GroupName = "Advanced", Order = -90)]
        public virtual string ObnetroExternalId { get; set; }

        [Display(Name = "Format", GroupName = "File Properties", Order = 10)]
        public virtual string Format { get; set; }

        [Display(Name = "Format Type", GroupName = "File Properties", Order = 20)]
        public virtual string FormatType { get; set; }

        /// <summary>
        /// The label states kilobytes, and as an int the property holds whole values only.
        /// </summary>
        [Display(Name = "Size (in Kbytes)", GroupName = "File Properties", Order = 30)]
        public virtual int Size { get; set; }

        /// <summary>
        /// Ignore keeps BaseUrl out of the content type's stored properties, so it exists only on
        /// the in-memory instance.
        /// </summary>
        [Ignore]
        public Uri BaseUrl { get; set; }

        /// <summary>
        /// False keeps these items out of implicit content export.
        /// </summary>
        protected override bool ShouldBeImplicitlyExported => false;

        /// <summary>
        /// Two instances loaded separately for the same ContentLink compare equal. Null or an
        /// object of any other type is unequal.
        /// </summary>
        public override bool Equals(object obj) {
            var mediaAsset = obj as ObnetroMediaAsset;
            if (mediaAsset == null)
                return false;

            return mediaAsset.ContentLink.Equals(ContentLink);
        }

        /// <summary>
        /// Uses the same ContentLink as Equals, so equal assets share a hash in sets and
        /// dictionaries.
        /// </summary>
        public override int GetHashCode() { return ContentLink.GetHashCode(); }

        public VersionStatus Status { get; set; }

        public bool IsPendingPublish { get; set; }

        public DateTime? StartPublish { get; set; }

        public DateTime? StopPublish { get; set; }

        public Blob BinaryData { get; set; }

        /// <summary>
        /// No blob container is supplied, and MimeType below is likewise always null.
        /// </summary>
        public Uri BinaryDataContainer => null;

        public Blob Thumbnail { get; set; }

        public string MimeType => null;
    }
}
