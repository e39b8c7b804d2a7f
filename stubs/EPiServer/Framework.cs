// Stand-in for Optimizely CMS 12: the framework's attributes, initialization, service location, blobs and cache.
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;

namespace EPiServer.Framework
{
    [AttributeUsage(AttributeTargets.Class)]
    public class InitializableModuleAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ModuleDependencyAttribute : Attribute
    {
        public ModuleDependencyAttribute(params Type[] dependencies) => Dependencies = dependencies;

        public Type[] Dependencies { get; }
    }

    public interface IInitializableModule
    {
        void Initialize(Initialization.InitializationEngine context);
        void Uninitialize(Initialization.InitializationEngine context);
    }
}

namespace EPiServer.Framework.Initialization
{
    /// <summary>
    /// The engine only gives access to services; it finds and runs no initializable modules, unlike
    /// Optimizely's engine, which runs them in dependency order.
    /// </summary>
    public class InitializationEngine
    {
        public InitializationEngine(IServiceProvider services) => Locate = new ServiceLocation.ServiceLocationHelper(services);

        public ServiceLocation.ServiceLocationHelper Locate { get; }
    }
}

namespace EPiServer.Framework.Blobs
{
    public abstract class Blob { }
}

namespace EPiServer.Framework.Localization
{
    // Named by a using line in src/; nothing of it is called.
    public abstract class LocalizationService { }
}

namespace EPiServer.Framework.DataAnnotations
{
    [AttributeUsage(AttributeTargets.Class)]
    public class TemplateDescriptorAttribute : Attribute
    {
        public bool Inherited { get; set; }
        public bool AvailableWithoutTag { get; set; }
        public Web.TemplateTypeCategories TemplateTypeCategory { get; set; }
        public string[] Tags { get; set; }
    }
}

namespace EPiServer.Framework.Web
{
    public enum TemplateTypeCategories { Endpoint }

    public static class RenderingTags
    {
        public const string Preview = "Preview";
        public const string Edit = "Edit";
    }
}

namespace EPiServer.Framework.Cache
{
    public interface ISynchronizedObjectInstanceCache
    {
        object Get(string key);
        void Insert(string key, object value, TimeSpan slidingExpiration, DateTime absoluteExpiration);
        void Remove(string key);
    }

    /// <summary>
    /// Backed by one local IMemoryCache, so Remove clears only this process's entry; Optimizely's
    /// synchronized cache also sends removals to the site's other servers.
    /// </summary>
    internal class SynchronizedObjectInstanceCache : ISynchronizedObjectInstanceCache
    {
        private readonly IMemoryCache _cache;

        public SynchronizedObjectInstanceCache(IMemoryCache cache) => _cache = cache;

        public object Get(string key) => _cache.Get(key);

        public void Insert(string key, object value, TimeSpan slidingExpiration, DateTime absoluteExpiration)
        {
            var options = new MemoryCacheEntryOptions();
            if (slidingExpiration > TimeSpan.Zero)
                options.SlidingExpiration = slidingExpiration;
            if (absoluteExpiration != default)
                options.AbsoluteExpiration = absoluteExpiration;
            _cache.Set(key, value, options);
        }

        public void Remove(string key) => _cache.Remove(key);
    }
}

namespace EPiServer.ServiceLocation
{
    public enum ServiceInstanceScope { Transient, Singleton, Scoped }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ServiceConfigurationAttribute : Attribute
    {
        public ServiceConfigurationAttribute() { }

        public ServiceConfigurationAttribute(Type serviceType) => ServiceType = serviceType;

        public Type ServiceType { get; }
        public ServiceInstanceScope Lifecycle { get; set; }
    }

    public delegate T ServiceAccessor<out T>();

    // The service provider that the host sets at start, behind Injected<T>.
    public static class ServiceLocator
    {
        public static IServiceProvider Current { get; set; }
    }

    public struct Injected<T>
    {
        public T Service => ServiceLocator.Current.GetRequiredService<T>();
    }

    public class ServiceLocationHelper
    {
        private readonly IServiceProvider _services;

        public ServiceLocationHelper(IServiceProvider services) => _services = services;

        public ServiceLocationHelper Advanced => this;

        /// <summary>
        /// Resolves from the provider passed to the engine, not from ServiceLocator.Current, so
        /// both must be set up to give the same services.
        /// </summary>
        public T GetInstance<T>() => _services.GetRequiredService<T>();
    }
}

namespace EPiServer.DataAnnotations
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ContentTypeAttribute : Attribute
    {
        public string GUID { get; set; }
        public string DisplayName { get; set; }
        public string GroupName { get; set; }
        public string Description { get; set; }
        public bool AvailableInEditMode { get; set; } = true;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class AdministrationSettingsAttribute : Attribute
    {
        public bool Visible { get; set; } = true;
        public bool CodeOnly { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class IgnoreAttribute : Attribute { }
}
