/*
 * Edit UI model transform that points both DownloadUrl and PublicUrl of the content data store
 * model at a DAM asset's DownloadUrl. Content that is not a DAM media asset is left unchanged.
 */
using EPiServer.Cms.Shell.UI.Rest.Models.Transforms;
using EPiServer.Cms.Shell.UI.Rest.Models;
using EPiServer.Core;
using EPiServer.ServiceLocation;
using Obnetro.Optimizely.DamConnector.Content;

namespace Obnetro.Optimizely.DamConnector.Editing;

[ServiceConfiguration(typeof(IModelTransform), Lifecycle = ServiceInstanceScope.Transient)]
public class ObnetroContentDataStoreModelTransform : TransformBase<ContentDataStoreModel>
{
        public override void TransformInstance(IContent source, ContentDataStoreModel target, IModelTransformContext context)
        {
                if(source is ObnetroMediaAsset media)
                {
                        target.DownloadUrl = media.DownloadUrl;
                        target.PublicUrl = media.DownloadUrl;
                }
        }

        /// <summary>
        /// An integer cast to TransformOrder sets where this transform runs relative to the others.
        /// </summary>
        public override TransformOrder Order => (TransformOrder)900;
}
