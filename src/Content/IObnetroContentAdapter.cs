/*
 * Declares the conversion from stored metadata DTOs into content: asset metadata, together with
 * its mapped identity, becomes a media item, and category metadata becomes a folder.
 */
using EPiServer.DataAbstraction;
using Obnetro.Optimizely.DamConnector.Content.Metadata;

namespace Obnetro.Optimizely.DamConnector.Content
{
    public interface IObnetroContentAdapter
    {
        ObnetroMediaAsset ConvertToObnetroMediaAsset(ObnetroAssetMetadataDto assetMetadataDto, MappedIdentity mappedIdentity);

        ObnetroAssetFolder ConvertToObnetroAssetFolder(ObnetroCategoryMetadataDto categoryMetadataDto);
    }
}
