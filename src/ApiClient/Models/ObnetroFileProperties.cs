/*
 * JSON shapes of an asset's file details in the Obnetro API; the image and video objects are
 * nested and stay null when the JSON lacks them.
 */
using System.Text.Json.Serialization;

namespace Obnetro.Optimizely.ApiClient.Models
{
    public class ObnetroFileProperties
    {
        [JsonPropertyName("format")]
        public string Format { get; set; }

        [JsonPropertyName("format_type")]
        public string FormatType { get; set; }

        /// <summary>
        /// Whole kilobytes; a fractional JSON number makes System.Text.Json throw.
        /// </summary>
        [JsonPropertyName("size_in_kbytes")]
        public int Size { get; set; }

        [JsonPropertyName("image_properties")]
        public ObnetroImageProperties ImageProperties { get; set; }

        [JsonPropertyName("video_properties")]
        public ObnetroVideoProperties VideoProperties { get; set; }
    }

    public class ObnetroImageProperties
    {
        [JsonPropertyName("width")]
        public double Width { get; set; }

        [JsonPropertyName("height")]
        public double Height { get; set; }

        [JsonPropertyName("aspect_ratio")]
        public double AspectRatio { get; set; }
    }

    /// <summary>
    /// Inherits width, height and aspect ratio, read from the same video object as the duration.
    /// </summary>
    public class ObnetroVideoProperties : ObnetroImageProperties
    {
        [JsonPropertyName("duration")]
        public double Duration { get; set; }
    }
}
