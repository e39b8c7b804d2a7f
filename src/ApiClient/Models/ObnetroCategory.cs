/*
 * JSON shapes of the Obnetro API's category list: ObnetroCategoriesResponse wraps the items, and
 * each category gives its path both whole and split into parts.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Obnetro.Optimizely.ApiClient.Models
{
    public class ObnetroCategory
    {
        [JsonPropertyName("id")]
        public string Id { get; set; }

        [JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonPropertyName("path")]
        public string Path { get; set; }

        [JsonPropertyName("parts")]
        public List<string> Parts { get; set; }
    }

    public class ObnetroCategoriesResponse
    {
        [JsonPropertyName("items")]
        public List<ObnetroCategory> Items { get; set; }
    }
}
