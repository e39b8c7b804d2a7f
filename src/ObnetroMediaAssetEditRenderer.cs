/*
 * Answers requests for a routed asset. If the Accept header lists text/html, it writes a small
 * HTML preview page; otherwise it redirects to the asset's base URL. Videos play from their
 * download URL, images show their base URL and any other asset shows its thumbnail, each limited
 * to 800 pixels wide.
 */
using EPiServer.ServiceLocation;
using EPiServer.Web.Routing.Matching;
using Microsoft.AspNetCore.Http;
using Microsoft.Net.Http.Headers;
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Obnetro.Optimizely.DamConnector.Content;

namespace Obnetro.Optimizely.DamConnector
{
    [ServiceConfiguration]
    public class ObnetroMediaAssetEditRenderer
    {
        private const string _contentType = "text/html";

        public async Task InvokeAsync(HttpContext context)
        {
            // The routed content has to be a media asset, or this cast throws.
            var asset = (ObnetroMediaAsset)context.Features.Get<IContentRouteFeature>().RoutedContentData.Content;

            if (!context.Request.GetTypedHeaders().Accept.Any(a => a.MediaType == _contentType))
            {
                context.Response.Redirect(asset.BaseUrl.ToString());
                return;
            }

            context.Response.ContentType = _contentType;
            var content = new StringBuilder();
            content.Append("<html><head></head><body>");
            if (asset is ObnetroVideoAsset)
            {
                content.Append($"<video controls style=\"max-width: 800px;\"><source src=\"{asset.DownloadUrl}\"></video>");
            }
            else if (asset is ObnetroImageAsset)
            {
                content.Append($"<img src=\"{asset.BaseUrl}\" style=\"max-width: 800px;\"></img>");
            }
            else
            {
                content.Append($"<img src=\"{asset.ThumbnailUrl}\" style=\"max-width: 800px;\"></img>");
            }

            content.Append("</body></html>");

            await context.Response.WriteAsync(content.ToString());
        }
    }
}
