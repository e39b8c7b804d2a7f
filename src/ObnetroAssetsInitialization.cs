/*
 * Registers a content provider for external assets when the CMS starts, and rewrites the public
 * URLs of those assets to their own base address. Initialize makes sure a named root folder
 * exists, passes its reference to the provider as the entry point, adds the provider to the
 * provider map and subscribes to URL generation. Uninitialize removes that subscription. The name
 * "obnetro-assets" links the provider to the URL check below.
 */
using System;
using System.Collections.Specialized;
using EPiServer;
using EPiServer.Core;
using EPiServer.Core.Routing;
using EPiServer.DataAbstraction;
using EPiServer.Framework;
using EPiServer.Framework.Initialization;
using EPiServer.Security;
using EPiServer.ServiceLocation;
using EPiServer.Web;
using Obnetro.Optimizely.DamConnector.Content;

namespace Obnetro.Optimizely.DamConnector
{
    [InitializableModule]
    [ModuleDependency(typeof(InitializationModule))]
    public class ObnetroAssetsInitialization : IInitializableModule
    {
        internal Injected<IContentLoader> ContentLoader { get; set; }

        public void Initialize(InitializationEngine context)
        {
            var contentRootService = context.Locate.Advanced.GetInstance<ContentRootService>();
            var rootName = "Obnetro Asset Library";

            // The root is looked up by name first so a restart does not register it again. After a
            // first registration it is read back so root holds its reference.
            var root = contentRootService.Get(rootName);
            if (ContentReference.IsNullOrEmpty(root))
            {
                contentRootService.Register<ObnetroAssetRootFolder>(rootName, new Guid("8ccdd697-9a0b-49c7-b133-c86386511bf3"), ContentReference.RootPage);
                root = contentRootService.Get(rootName);
            }

            // Search is the only capability declared, and the root folder reference becomes the
            // provider's entry point.
            var initializationParameters = new NameValueCollection
            {
                { "capabilities", ContentProviderCapabilities.Search.ToString() },
                { "entryPoint", root.ToString() }
            };

            var obnetroProvider = new ObnetroProvider();
            obnetroProvider.Initialize("obnetro-assets", initializationParameters);

            context.Locate.Advanced.GetInstance<IContentProviderManager>().ProviderMap.AddProvider(obnetroProvider);

            context.Locate.Advanced.GetInstance<IContentUrlGeneratorEvents>().GeneratingUrl += GenerateAssetUrl;
        }

        public void Uninitialize(InitializationEngine context)
        {
            context.Locate.Advanced.GetInstance<IContentUrlGeneratorEvents>().GeneratingUrl -= GenerateAssetUrl;
        }

        private void GenerateAssetUrl(object sender, UrlGeneratorEventArgs e)
        {
            // Edit and preview URLs are left as the CMS builds them. Only links outside those
            // modes are rewritten.
            if (e.Context.ContextMode.EditOrPreview())
            {
                return;
            }

            var contentRef = e.Context.ContentLink;
            // Content from other providers is skipped. The null-conditional makes a null link
            // count as a non-match.
            if (!"obnetro-assets".Equals(contentRef?.ProviderName, StringComparison.InvariantCultureIgnoreCase))
            {
                return;
            }
            // Content that is not a media asset, or that has no base URL, keeps its generated URL.
            if(ContentLoader.Service.Get<IContent>(contentRef) is not ObnetroMediaAsset asset || asset.BaseUrl == null)
            {
                return;
            }

            // Marking the URL routed, with no trailing slash, makes the link point straight at the
            // asset's base address.
            e.Context.Url = new UrlBuilder(asset.BaseUrl);
            e.AppendTrailingSlash = false;
            e.State = RoutingState.Routed;

        }
    }
}
