/*
 * Registers two endpoint render templates for ObnetroMediaAsset and its subtypes. One is used when
 * no rendering tag is requested and carries no request delegate. The other applies only under the
 * Preview and Edit tags, hands requests to ObnetroMediaAssetEditRenderer.InvokeAsync, and carries
 * two authorization policies.
 */
using EPiServer.Framework.DataAnnotations;
using EPiServer.Framework.Web;
using EPiServer.Web;
using EPiServer.Web.Routing.Matching;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Obnetro.Optimizely.DamConnector.Content;

namespace Obnetro.Optimizely.DamConnector
{
    [TemplateDescriptor(Inherited = true, AvailableWithoutTag = true, TemplateTypeCategory = TemplateTypeCategories.Endpoint)]
    public class ObnetroMediaAssetEndpoint : Endpoint, IRenderTemplate<ObnetroMediaAsset>
    {
        private static readonly ContentActionDescriptor _mediaContentActionDescriptor = new ContentActionDescriptor
        {
            Inherited = true,
            ModelType = typeof(ObnetroMediaAsset)
        };

        /// <summary>
        /// The request delegate passed to the base is null; only the action descriptor metadata is
        /// attached.
        /// </summary>
        public ObnetroMediaAssetEndpoint() 
            : base(null, new EndpointMetadataCollection(_mediaContentActionDescriptor), "ObnetroMediaAssetPreviewEndpoint")
        {
        }
    }

    [TemplateDescriptor(
    Inherited = true,
    Tags = new string[] { RenderingTags.Preview, RenderingTags.Edit },
    AvailableWithoutTag = false,
    TemplateTypeCategory = TemplateTypeCategories.Endpoint)]
    public class ObnetroMediaAssetPreviewEndpoint : Endpoint, IRenderTemplate<ObnetroMediaAsset>
    {
        private static readonly ContentActionDescriptor _mediaContentActionDescriptor = new ContentActionDescriptor()
        {
            Inherited = true,
            ModelType = typeof(ObnetroMediaAsset)
        };

        // Both AuthorizeAttribute instances go into the endpoint metadata, so a request must
        // satisfy both named policies to reach the renderer.
        private static readonly AuthorizeAttribute _authorizeEditAttribute = new AuthorizeAttribute("episerver:read");
        private static readonly AuthorizeAttribute _authorizeContentAttribute = new AuthorizeAttribute("episerver:cmsedit");

        public ObnetroMediaAssetPreviewEndpoint(
            ObnetroMediaAssetEditRenderer renderer)
            : base(renderer.InvokeAsync, new EndpointMetadataCollection(_mediaContentActionDescriptor, _authorizeContentAttribute, _authorizeEditAttribute), "ObnetroMediaAssetPreviewEndpoint")
        {
        }
    }
}
