// Stand-in for Optimizely CMS 12: context modes, URL generation, rendering templates and routed content.
using EPiServer.Core;
using EPiServer.Core.Routing;
using EPiServer.Web;

namespace EPiServer.Web
{
    public enum ContextMode { Default, Edit, Preview }

    public static class ContextModeExtensions
    {
        public static bool EditOrPreview(this ContextMode mode) => mode is ContextMode.Edit or ContextMode.Preview;
    }

    public class SiteDefinition { }

    public interface IRenderTemplate<in TModel> { }

    // The CMS's own initialization; the stand-in's MapCms does that part itself.
    public class InitializationModule { }
}

namespace EPiServer.Core.Routing
{
    public enum RoutingState { NotHandled, Routed }

    public class UrlGeneratorContext
    {
        public ContentReference ContentLink { get; set; }
        public ContextMode ContextMode { get; set; }
        public UrlBuilder Url { get; set; }
    }

    public class UrlGeneratorEventArgs : EventArgs
    {
        public UrlGeneratorEventArgs(UrlGeneratorContext context) => Context = context;

        public UrlGeneratorContext Context { get; }
        public bool AppendTrailingSlash { get; set; } = true;
        public RoutingState State { get; set; }
    }

    public interface IContentUrlGeneratorEvents
    {
        event EventHandler<UrlGeneratorEventArgs> GeneratingUrl;
    }
}

namespace EPiServer.Web.Routing
{
    // Raises GeneratingUrl and answers the URL that a handler routed; in edit or preview mode the preview URL otherwise.
    public class UrlResolver : IContentUrlGeneratorEvents
    {
        public event EventHandler<UrlGeneratorEventArgs> GeneratingUrl;

        public virtual string GetUrl(ContentReference contentLink, ContextMode contextMode)
        {
            var args = new UrlGeneratorEventArgs(new UrlGeneratorContext { ContentLink = contentLink, ContextMode = contextMode });
            GeneratingUrl?.Invoke(this, args);
            if (args.State == RoutingState.Routed)
                return args.Context.Url.ToString();
            // An unrouted link outside edit and preview gives null here, where Optimizely builds a
            // URL from the content's place in the site; AppendTrailingSlash is never read by this
            // stub.
            return contextMode.EditOrPreview() ? $"/episerver/cms/preview/{contentLink}" : null;
        }
    }
}

namespace EPiServer.Web.Routing.Matching
{
    public class ContentActionDescriptor
    {
        public bool Inherited { get; set; }
        public Type ModelType { get; set; }
    }

    public class RoutedContentData
    {
        public RoutedContentData(IContent content) => Content = content;

        public IContent Content { get; }
    }

    public interface IContentRouteFeature
    {
        RoutedContentData RoutedContentData { get; }
    }

    public class ContentRouteFeature : IContentRouteFeature
    {
        public ContentRouteFeature(IContent content) => RoutedContentData = new RoutedContentData(content);

        public RoutedContentData RoutedContentData { get; }
    }
}

namespace EPiServer.Security
{
    public class SecurityEntityProvider { }
}
