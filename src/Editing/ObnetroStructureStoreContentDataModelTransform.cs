/*
 * Edit UI transform for the structure store model of DAM media assets. It sets the download and
 * public URLs to the asset's DownloadUrl and replaces the thumbnail with a site-relative path.
 * Other content is left unchanged.
 */
using EPiServer.Cms.Shell.UI.Rest.Models;
using EPiServer.Cms.Shell.UI.Rest.Models.Transforms;
using EPiServer.Core;
using EPiServer.ServiceLocation;
using Obnetro.Optimizely.DamConnector.Content;

namespace Obnetro.Optimizely.DamConnector.Editing;

[ServiceConfiguration(typeof(IModelTransform), Lifecycle = ServiceInstanceScope.Transient)]
public class ObnetroStructureStoreContentDataModelTransform : TransformBase<StructureStoreContentDataModel>
{
        public override void TransformInstance(IContent source, StructureStoreContentDataModel target, IModelTransformContext context)
        {
                if(source is ObnetroMediaAsset media)
                {
                        // The path is built from the ContentLink's string form, which includes the
                        // provider name, rather than from the DAM's ThumbnailUrl.
                        target.ThumbnailUrl = $"/obnetro-asset-thumbnail/{media.ContentLink}";
                        target.DownloadUrl = media.DownloadUrl;
                        target.PublicUrl = media.DownloadUrl;
                }
        }

        public override TransformOrder Order => (TransformOrder)900;
}
