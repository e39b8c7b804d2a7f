/*
 * Maps Obnetro categories and assets to flat DTOs, and writes or reads them as JSON with default
 * System.Text.Json settings, so property names round-trip unchanged. Every method is virtual, and
 * each Serialize method calls its Map method, so overriding a Map method also changes the stored
 * JSON.
 */
using Obnetro.Optimizely.ApiClient.Models;

namespace Obnetro.Optimizely.DamConnector.Content.Metadata
{
    using System.Text.Json;

    public class ObnetroMetadataSerializer : IObnetroMetadataSerializer
    {
        public virtual string SerializeCategoryMetadata(ObnetroCategory category)
        {
            return JsonSerializer.Serialize(MapToCategoryDto(category));
        }
        public virtual ObnetroCategoryMetadataDto MapToCategoryDto(ObnetroCategory category)
        {
            return new ObnetroCategoryMetadataDto()
            {
                Id = category.Id,
                Name = category.Name,
                Parts = category.Parts,
                Path = category.Path
            };
        }

        public virtual ObnetroCategoryMetadataDto DeserializeCategoryMetadata(string data)
        {
            // Expects JSON written by SerializeCategoryMetadata; with default options, property
            // names are matched case-sensitively.
            return JsonSerializer.Deserialize<ObnetroCategoryMetadataDto>(data);
        }

        public virtual string SerializeAssetMetadata(ObnetroAsset asset)
        {
            return JsonSerializer.Serialize(MapToAssetMetadataDto(asset));
        }

        public virtual ObnetroAssetMetadataDto MapToAssetMetadataDto(ObnetroAsset asset)
        {
            return new ObnetroAssetMetadataDto()
            {
                Id = asset.Id,
                ExternalId = asset.ExternalId,
                Filename = asset.Filename,
                Created = asset.Created,
                LastUpdated = asset.LastUpdated,
                ReleaseDate = asset.Security?.ReleaseDate,
                ExpirationDate = asset.Security?.ExpirationDate,
                FileProperties = asset.FileProperties,
                ThumbnailLink = asset.Thumbnails?["125px"]?.Url,
                DownloadLink = asset.Links?.Download
            };
        }

        public virtual ObnetroAssetMetadataDto DeserializeAssetMetadata(string data)
        {
            return JsonSerializer.Deserialize<ObnetroAssetMetadataDto>(data);
        }
    }
}
