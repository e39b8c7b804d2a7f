/*
 * JSON shapes of the Obnetro API's asset search answers, bound by snake_case names through
 * System.Text.Json. ObnetroAssetsResponse holds one page of ObnetroAsset items with the total
 * count. For scrolled searches it also carries the scroll id that fetches the next page. Names
 * absent from the JSON leave a property at its default.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Obnetro.Optimizely.ApiClient.Models
{
    public class ObnetroAsset
    {
        [JsonPropertyName("id")]
        public string Id { get; set; }

        [JsonPropertyName("external_id")]
        public string ExternalId { get; set; }

        [JsonPropertyName("filename")]
        public string Filename { get; set; }

        /// <summary>
        /// System.Text.Json reads this from an ISO 8601 string; if the field is absent it stays
        /// DateTime.MinValue.
        /// </summary>
        [JsonPropertyName("created_date")]
        public DateTime Created { get; set; }

        [JsonPropertyName("last_update_date")]
        public DateTime LastUpdated { get; set; }

        [JsonPropertyName("file_properties")]
        public ObnetroFileProperties FileProperties { get; set; }

        [JsonPropertyName("security")]
        public ObnetroSecurity Security { get; set; }

        /// <summary>
        /// Keyed by the property names of the JSON thumbnails object, one entry per thumbnail.
        /// </summary>
        [JsonPropertyName("thumbnails")]
        public Dictionary<string, ObnetroThumbnail> Thumbnails { get; set; }

        [JsonPropertyName("_links")]
        public ObnetroLinks Links { get; set; }
    }

    public class ObnetroSecurity
    {
        /// <summary>
        /// Nullable, so a JSON null stays null instead of failing deserialization.
        /// </summary>
        [JsonPropertyName("release_date")]
        public DateTime? ReleaseDate { get; set; }

        [JsonPropertyName("expiration_date")]
        public DateTime? ExpirationDate { get; set; }
    }

    public class ObnetroThumbnail
    {
        [JsonPropertyName("url")]
        public string Url { get; set; }
    }

    public class ObnetroLinks
    {
        [JsonPropertyName("download")]
        public string Download { get; set; }
    }

    public class ObnetroAssetsResponse
    {
        [JsonPropertyName("total_count")]
        public int TotalCount { get; set; }

        [JsonPropertyName("items")]
        public List<ObnetroAsset> Items { get; set; }

        [JsonPropertyName("scroll_id")]
        public string ScrollId { get; set; }

        [JsonPropertyName("scroll_timeout")]
        public string ScrollTimeout { get; set; }
    }
}
