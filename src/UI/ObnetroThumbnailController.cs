using Microsoft.AspNetCore.Mvc;
using EPiServer;
using EPiServer.Core;
using Obnetro.Optimizely.DamConnector.Content;
using Obnetro.Optimizely.DamConnector.Helpers;

namespace Obnetro.Optimizely.DamConnector.UI
{
    /// <summary>
    /// Controller that redirects to the thumbnail of a Obnetro asset
    /// </summary>
    public class ObnetroThumbnailController : Controller
    {
        private readonly IContentLoader _contentLoader;
        /// <summary>
        /// Initializes a new instance of the <see cref="ObnetroThumbnailController"/> class.
        /// </summary>
        /// <param name="contentLoader">The <see cref="IContentLoader"/></param>
        public ObnetroThumbnailController(IContentLoader contentLoader)
        {
            _contentLoader = contentLoader;
        }


        /// <summary>
        /// Redirects to the thumbnail of the asset
        /// </summary>
        /// <param name="contentRef">The content reference of the asset</param>
        /// <returns>A redirect to the thumbnail, or not found</returns>
        [Route("obnetro-asset-thumbnail/{contentRef}", Name = "obnetro-thumbnail")]
        public ActionResult Index(string contentRef)
        {
            if (!ContentReference.TryParse(contentRef, out var sanitizedContentRef))
            {
                return NotFound();
            }
            if (!_contentLoader.TryGet<ObnetroMediaAsset>(sanitizedContentRef, out var asset))
            {
                return NotFound();
            }

            if (!string.IsNullOrEmpty(asset.ThumbnailUrl))
            {
                return Redirect(asset.ThumbnailUrl);
            }

            string url = new ObnetroAssetUrlBuilder(asset)
                .AddWidth(80)
                .AddHeight(80)
                .Build();

            if (string.IsNullOrEmpty(url)) 
            {
                return NotFound();
            }
            return Redirect(url);
        }
    }
}
