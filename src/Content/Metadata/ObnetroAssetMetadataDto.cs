/*
 * Holds the asset data stored as JSON on an identity mapping, from which media content is later
 * rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using Obnetro.Optimizely.ApiClient.Models;

namespace Obnetro.Optimizely.DamConnector.Content.Metadata
{
    public class ObnetroAssetMetadataDto
    {
        public string Id { get; set; }
        public string ExternalId { get; set; }
        public string Filename { get; set; }
        public DateTime Created { get; set; }
        public DateTime LastUpdated { get; set; }
        public DateTime? ReleaseDate { get; set; }
        public DateTime? ExpirationDate { get; set; }
        /// <summary>
        /// Instances built with new start with an empty dictionary whose keys compare
        /// case-insensitively, so "Title" and "title" name the same field.
        /// </summary>
        public Dictionary<string, JsonElement> Fields { get; set; } = new(StringComparer.InvariantCultureIgnoreCase);
        public ObnetroFileProperties FileProperties { get; set; }

        public string DownloadLink { get; set; }
        public string ThumbnailLink { get; set; }
    }
}
