// Stand-in for Optimizely CMS 12: content references, content model, content providers, loading and caching.
using System.Collections.Concurrent;
using System.Collections.Specialized;
using EPiServer.Core;
using EPiServer.Framework.Blobs;
using EPiServer.Framework.Cache;
using EPiServer.ServiceLocation;

namespace EPiServer.Core
{
    public class ContentReference : IEquatable<ContentReference>
    {
        public ContentReference(int id, int workId = 0, string providerName = null)
        {
            ID = id;
            WorkID = workId;
            ProviderName = string.IsNullOrEmpty(providerName) ? null : providerName;
        }

        public int ID { get; }
        public int WorkID { get; }
        public string ProviderName { get; }

        public static ContentReference EmptyReference { get; } = new(0);
        public static ContentReference RootPage { get; } = new(1);

        public static bool IsNullOrEmpty(ContentReference link) => link == null || link.ID == 0;

        public static bool TryParse(string text, out ContentReference link)
        {
            link = null;
            var parts = (text ?? "").Split('_', 3);
            if (!int.TryParse(parts[0], out var id) || id < 0)
                return false;
            var workId = 0;
            if (parts.Length > 1 && parts[1].Length > 0 && !int.TryParse(parts[1], out workId))
                return false;
            link = new ContentReference(id, workId, parts.Length > 2 ? parts[2] : null);
            return true;
        }

        public static ContentReference Parse(string text) =>
            TryParse(text, out var link) ? link : throw new FormatException($"'{text}' is not a content reference");

        public override string ToString() =>
            ProviderName != null ? $"{ID}_{(WorkID == 0 ? "" : WorkID)}_{ProviderName}" : WorkID != 0 ? $"{ID}_{WorkID}" : $"{ID}";

        public bool Equals(ContentReference other) =>
            other != null && other.ID == ID && other.WorkID == WorkID && string.Equals(other.ProviderName, ProviderName, StringComparison.OrdinalIgnoreCase);

        public override bool Equals(object obj) => Equals(obj as ContentReference);

        public override int GetHashCode() => HashCode.Combine(ID, WorkID, ProviderName?.ToLowerInvariant());
    }

    public interface IContent
    {
        ContentReference ContentLink { get; set; }
        ContentReference ParentLink { get; set; }
        Guid ContentGuid { get; set; }
        string Name { get; set; }
    }

    public interface IVersionable
    {
        VersionStatus Status { get; set; }
        bool IsPendingPublish { get; set; }
        DateTime? StartPublish { get; set; }
        DateTime? StopPublish { get; set; }
    }

    public interface IContentMedia : IContent
    {
        Blob BinaryData { get; set; }
        Uri BinaryDataContainer { get; }
        Blob Thumbnail { get; set; }
        string MimeType { get; }
    }

    public interface IContentImage : IContentMedia { }

    public interface IContentVideo : IContentMedia { }

    /// <summary>
    /// Only two statuses in this stub; Optimizely's VersionStatus has more, such as CheckedOut and
    /// CheckedIn.
    /// </summary>
    public enum VersionStatus { Published, DelayedPublish }

    public interface ILanguageSelector { }

    public class BasicContent : IContent
    {
        public ContentReference ContentLink { get; set; } = ContentReference.EmptyReference;
        public ContentReference ParentLink { get; set; }
        public Guid ContentGuid { get; set; }
        public string Name { get; set; }
        public DateTime Created { get; set; }
        public string CreatedBy { get; set; }
        public DateTime Changed { get; set; }
        public string ChangedBy { get; set; }
        public DateTime Saved { get; set; }
        public bool IsReadOnly { get; private set; }

        protected virtual bool ShouldBeImplicitlyExported => true;

        /// <summary>
        /// Does nothing in this stub; in Optimizely it clears the content's modified tracking.
        /// </summary>
        public void ResetModified() { }

        public void MakeReadOnly() => IsReadOnly = true;
    }

    public class GetChildrenReferenceResult
    {
        public ContentReference ContentLink { get; set; }
        public bool IsLeafNode { get; set; }
        public Type ModelType { get; set; }
    }

    public class CacheSettings
    {
        public bool CancelCaching { get; set; }
        public TimeSpan SlidingExpiration { get; set; }
        public DateTime AbsoluteExpiration { get; set; }
    }

    [Flags]
    public enum ContentProviderCapabilities { None = 0, Search = 1 }

    public abstract class ContentProvider
    {
        private Injected<ISynchronizedObjectInstanceCache> Cache { get; set; }
        private Injected<IContentCacheKeyCreator> CacheKeyCreator { get; set; }

        public string ProviderKey { get; private set; }
        public ContentReference EntryPoint { get; private set; }

        public virtual void Initialize(string name, NameValueCollection config)
        {
            ProviderKey = name;
            EntryPoint = ContentReference.Parse(config["entryPoint"]);
        }

        protected abstract IContent LoadContent(ContentReference contentLink, ILanguageSelector languageSelector);

        protected virtual IList<GetChildrenReferenceResult> LoadChildrenReferencesAndTypes(ContentReference contentLink, string languageId, out bool languageSpecific)
        {
            languageSpecific = false;
            return new List<GetChildrenReferenceResult>();
        }

        protected virtual void SetCacheSettings(IContent content, CacheSettings cacheSettings) { }

        protected virtual void SetCacheSettings(ContentReference contentReference, IEnumerable<GetChildrenReferenceResult> children, CacheSettings cacheSettings) { }

        public IContent GetContent(ContentReference contentLink, ILanguageSelector languageSelector = null)
        {
            var key = CacheKeyCreator.Service.CreateCommonCacheKey(contentLink);
            if (Cache.Service.Get(key) is IContent cached)
                return cached;
            var content = LoadContent(contentLink, languageSelector);
            if (content != null)
            {
                var settings = new CacheSettings();
                SetCacheSettings(content, settings);
                Insert(key, content, settings);
            }
            return content;
        }

        public IList<GetChildrenReferenceResult> GetChildrenReferences(ContentReference contentLink, string languageId = null)
        {
            var key = CacheKeyCreator.Service.CreateCommonCacheKey(contentLink) + ":children";
            if (Cache.Service.Get(key) is IList<GetChildrenReferenceResult> cached)
                return cached;
            var children = LoadChildrenReferencesAndTypes(contentLink, languageId, out _);
            var settings = new CacheSettings();
            SetCacheSettings(contentLink, children, settings);
            Insert(key, children, settings);
            return children;
        }

        private void Insert(string key, object value, CacheSettings settings)
        {
            if (!settings.CancelCaching)
                Cache.Service.Insert(key, value, settings.SlidingExpiration, settings.AbsoluteExpiration);
        }
    }

    public class ContentProviderMap
    {
        internal ConcurrentDictionary<string, ContentProvider> Providers { get; } = new(StringComparer.OrdinalIgnoreCase);

        public void AddProvider(ContentProvider provider) => Providers[provider.ProviderKey] = provider;
    }

    public interface IContentProviderManager
    {
        ContentProviderMap ProviderMap { get; }
        ContentProvider GetProvider(string providerName);
    }

    internal class ContentProviderManager : IContentProviderManager
    {
        public ContentProviderMap ProviderMap { get; } = new();

        public ContentProvider GetProvider(string providerName) =>
            providerName != null && ProviderMap.Providers.TryGetValue(providerName, out var provider) ? provider : null;

        // The provider that serves a reference: by its provider name, or as the provider's entry point.
        internal ContentProvider ProviderFor(ContentReference link) =>
            GetProvider(link.ProviderName) ?? ProviderMap.Providers.Values.FirstOrDefault(p => link.Equals(p.EntryPoint));
    }

    // Content roots (such as a provider's entry point) are kept in memory.
    public class ContentRootService
    {
        private readonly ConcurrentDictionary<string, IContent> _roots = new();
        private int _lastId = ContentReference.RootPage.ID;

        public ContentReference Get(string name) =>
            _roots.TryGetValue(name, out var root) ? root.ContentLink : ContentReference.EmptyReference;

        public void Register<T>(string name, Guid guid, ContentReference parent) where T : IContent
        {
            var root = Activator.CreateInstance<T>();
            root.Name = name;
            root.ContentGuid = guid;
            root.ParentLink = parent;
            root.ContentLink = new ContentReference(Interlocked.Increment(ref _lastId));
            _roots.TryAdd(name, root);
        }

        internal IEnumerable<IContent> All => _roots.Values;
    }

    public interface IContentCacheKeyCreator
    {
        string CreateCommonCacheKey(ContentReference contentLink);
    }

    internal class ContentCacheKeyCreator : IContentCacheKeyCreator
    {
        public string CreateCommonCacheKey(ContentReference contentLink) => "EPContent:" + contentLink.ToString().ToLowerInvariant();
    }
}

namespace EPiServer
{
    public interface IContentLoader
    {
        T Get<T>(ContentReference contentLink) where T : IContent;
        bool TryGet<T>(ContentReference contentLink, out T content) where T : IContent;
        IEnumerable<T> GetChildren<T>(ContentReference contentLink) where T : IContent;
    }

    // Content under a provider's name, and the children of its entry point, come from that provider; the roots from memory.
    internal class ContentLoader : IContentLoader
    {
        private readonly ContentProviderManager _providers;
        private readonly ContentRootService _roots;

        public ContentLoader(IContentProviderManager providers, ContentRootService roots)
        {
            _providers = (ContentProviderManager)providers;
            _roots = roots;
        }

        /// <summary>
        /// Throws KeyNotFoundException both when content is missing and when it has another type,
        /// unlike Optimizely, which throws ContentNotFoundException or TypeMismatchException.
        /// </summary>
        public T Get<T>(ContentReference contentLink) where T : IContent =>
            TryGet<T>(contentLink, out var content) ? content : throw new KeyNotFoundException($"Content {contentLink} of type {typeof(T).Name} not found");

        public bool TryGet<T>(ContentReference contentLink, out T content) where T : IContent
        {
            // Links without a provider name are looked up only among the in-memory roots, while
            // Optimizely loads them from its database.
            var found = contentLink == null ? null
                : contentLink.ProviderName != null ? _providers.GetProvider(contentLink.ProviderName)?.GetContent(contentLink)
                : _roots.All.FirstOrDefault(r => r.ContentLink.Equals(contentLink));
            content = found is T typed ? typed : default;
            return found is T;
        }

        public IEnumerable<T> GetChildren<T>(ContentReference contentLink) where T : IContent
        {
            var provider = _providers.ProviderFor(contentLink);
            var children = provider == null
                ? _roots.All.Where(r => contentLink.Equals(r.ParentLink))
                : provider.GetChildrenReferences(contentLink).Select(c => provider.GetContent(c.ContentLink));
            return children.OfType<T>().ToList();
        }
    }

    public class UrlBuilder
    {
        private readonly Uri _uri;

        public UrlBuilder(Uri uri) => _uri = uri;

        public override string ToString() => _uri.ToString();
    }
}
