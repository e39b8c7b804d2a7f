/*
 * Converts categories and assets to metadata DTOs and to and from their JSON text, the form stored
 * on identity mappings. Each Serialize method maps to a DTO first, and each Deserialize method
 * reads that JSON back into a DTO.
 */
using Obnetro.Optimizely.ApiClient.Models;

namespace Obnetro.Optimizely.DamConnector.Content.Metadata
{
    public interface IObnetroMetadataSerializer
    {
        string SerializeCategoryMetadata(ObnetroCategory category);
        ObnetroCategoryMetadataDto MapToCategoryDto(ObnetroCategory category);
        ObnetroCategoryMetadataDto DeserializeCategoryMetadata(string data);

        string SerializeAssetMetadata(ObnetroAsset asset);
        ObnetroAssetMetadataDto MapToAssetMetadataDto(ObnetroAsset asset);
        ObnetroAssetMetadataDto DeserializeAssetMetadata(string data);
    }
}
