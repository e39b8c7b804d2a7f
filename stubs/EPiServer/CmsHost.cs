// Stand-in for Optimizely CMS 12: the host's part. AddCms registers the CMS services and the plug-ins' [ServiceConfiguration]
// classes and [ScheduledPlugIn] jobs; MapCms runs the [InitializableModule]s and serves the edit-mode stores, preview,
// public links, scheduled jobs and the protected modules' client files.
using System.Collections.Specialized;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using EPiServer;
using EPiServer.Approvals;
using EPiServer.Cms.Shell.Service.Internal;
using EPiServer.Cms.Shell.UI.Rest.Approvals.Internal;
using EPiServer.Cms.Shell.UI.Rest.Capabilities;
using EPiServer.Cms.Shell.UI.Rest.ContentQuery;
using EPiServer.Cms.Shell.UI.Rest.Models;
using EPiServer.Cms.Shell.UI.Rest.Models.Transforms;
using EPiServer.Cms.Shell.UI.Rest.Models.Transforms.Internal;
using EPiServer.Construction.Internal;
using EPiServer.Core;
using EPiServer.Core.Routing;
using EPiServer.DataAbstraction;
using EPiServer.DataAbstraction.Internal;
using EPiServer.Framework;
using EPiServer.Framework.Cache;
using EPiServer.Framework.DataAnnotations;
using EPiServer.Framework.Initialization;
using EPiServer.Framework.Web;
using EPiServer.Notification;
using EPiServer.PlugIn;
using EPiServer.Scheduler;
using EPiServer.Security;
using EPiServer.ServiceLocation;
using EPiServer.Shell;
using EPiServer.Shell.ContentQuery;
using EPiServer.Shell.Modules;
using EPiServer.Shell.Rest;
using EPiServer.Shell.Services.Rest;
using EPiServer.Shell.ViewComposition;
using EPiServer.Web;
using EPiServer.Web.Routing;
using EPiServer.Web.Routing.Matching;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Options;

namespace EPiServer
{
    // The classes of the loaded assemblies that are built against the CMS.
    internal class CmsPlugIns
    {
        public Assembly[] Assemblies { get; } = AppDomain.CurrentDomain.GetAssemblies()
            .Where(a => !a.IsDynamic && a.GetReferencedAssemblies().Any(r => r.Name == "EPiServer")).ToArray();

        public IEnumerable<Type> Types => Assemblies.SelectMany(a => a.GetTypes()).Where(t => t.IsClass && !t.IsAbstract);

        public IEnumerable<Type> With<TAttribute>() where TAttribute : Attribute => Types.Where(t => t.IsDefined(typeof(TAttribute)));
    }

    internal class ModelTransformContext : IModelTransformContext { }
}

namespace Microsoft.Extensions.DependencyInjection
{
    public static class CmsServiceCollectionExtensions
    {
        public static IServiceCollection AddCms(this IServiceCollection services)
        {
            var plugIns = new CmsPlugIns();
            services.AddSingleton(plugIns).AddMemoryCache()
                .AddSingleton<IContentProviderManager, ContentProviderManager>()
                .AddSingleton<ContentRootService>()
                .AddSingleton<IContentLoader, ContentLoader>()
                .AddSingleton<IdentityMappingService>()
                .AddSingleton<ContentTypeRepository, DefaultContentTypeRepository>()
                .AddSingleton<ContentFactory>()
                .AddSingleton<ISynchronizedObjectInstanceCache, SynchronizedObjectInstanceCache>()
                .AddSingleton<IContentCacheKeyCreator, ContentCacheKeyCreator>()
                .AddSingleton<UrlResolver>()
                .AddSingleton<IContentUrlGeneratorEvents>(s => s.GetRequiredService<UrlResolver>())
                .AddSingleton<ApprovalStore>()
                .AddSingleton<IApprovalDefinitionRepository>(s => s.GetRequiredService<ApprovalStore>())
                .AddSingleton<IApprovalDefinitionVersionRepository>(s => s.GetRequiredService<ApprovalStore>())
                .AddSingleton<IApprovalRepository>(s => s.GetRequiredService<ApprovalStore>())
                .AddSingleton<IApprovalEngine>(s => s.GetRequiredService<ApprovalStore>())
                .AddSingleton<QueryableNotificationUserService>()
                .AddSingleton<ContentLoaderService>()
                .AddSingleton<SecurityEntityProvider>()
                .AddTransient<ServiceAccessor<SiteDefinition>>(_ => () => new SiteDefinition())
                .AddTransient<ApprovalService>();

            var mvc = services.AddControllers();
            foreach (var assembly in plugIns.Assemblies)
                mvc.AddApplicationPart(assembly);

            foreach (var type in plugIns.Types)
            {
                foreach (var configuration in type.GetCustomAttributes<ServiceConfigurationAttribute>())
                {
                    var lifetime = configuration.Lifecycle switch
                    {
                        ServiceInstanceScope.Singleton => ServiceLifetime.Singleton,
                        ServiceInstanceScope.Scoped => ServiceLifetime.Scoped,
                        _ => ServiceLifetime.Transient
                    };
                    services.Add(new ServiceDescriptor(configuration.ServiceType ?? type, type, lifetime));
                }
                if (type.IsDefined(typeof(ScheduledPlugInAttribute)))
                    services.AddTransient(type);
            }
            return services;
        }
    }
}

namespace Microsoft.AspNetCore.Builder
{
    public static class CmsApplicationBuilderExtensions
    {
        public static WebApplication MapCms(this WebApplication app)
        {
            ServiceLocator.Current = app.Services;
            var plugIns = app.Services.GetRequiredService<CmsPlugIns>();
            var loader = app.Services.GetRequiredService<IContentLoader>();

            var engine = new InitializationEngine(app.Services);
            // Modules are initialized in the order reflection finds them, with no ModuleDependency
            // ordering, unlike Optimizely, which initializes a module's dependencies first.
            foreach (var type in plugIns.With<InitializableModuleAttribute>().Where(typeof(IInitializableModule).IsAssignableFrom))
                ((IInitializableModule)ActivatorUtilities.CreateInstance(app.Services, type)).Initialize(engine);

            foreach (var module in app.Services.GetRequiredService<IOptions<ProtectedModuleOptions>>().Value.Items)
            {
                var folder = Path.Combine(AppContext.BaseDirectory, "modules", "_protected", module.Name);
                if (Directory.Exists(folder))
                    app.UseStaticFiles(new StaticFileOptions { FileProvider = new PhysicalFileProvider(folder), RequestPath = "/episerver/" + module.Name, ServeUnknownFileTypes = true });
            }

            app.MapControllers();

            app.MapGet("/episerver/shell/stores/component", (string area, HttpContext http) =>
                plugIns.With<ComponentAttribute>()
                    .Select(t => (ComponentDefinitionBase)ActivatorUtilities.CreateInstance(http.RequestServices, t))
                    .Where(c => c.PlugInAreas?.Contains(area) == true)
                    .Select(c => new { c.WidgetType, c.Title, c.Description, c.Categories, c.SortOrder, Settings = c.Settings.ToDictionary(s => s.Name, s => s.Value) }));

            app.MapGet("/episerver/shell/stores/repository/{key}", (string key, HttpContext http) =>
            {
                var descriptor = http.RequestServices.GetServices<IContentRepositoryDescriptor>().FirstOrDefault(d => d.Key == key);
                return descriptor == null ? Results.NotFound() : Results.Json(new
                {
                    descriptor.Key, descriptor.Name, Roots = descriptor.Roots.Select(r => r.ToString()),
                    ContainedTypes = TypeIdentifiers(descriptor.ContainedTypes), MainNavigationTypes = TypeIdentifiers(descriptor.MainNavigationTypes),
                    LinkableTypes = TypeIdentifiers(descriptor.LinkableTypes), CreatableTypes = TypeIdentifiers(descriptor.CreatableTypes)
                });
            });

            app.MapGet("/episerver/cms/stores/contentstructure", (HttpContext http) =>
            {
                var query = http.Request.Query;
                var parameters = new ContentQueryParameters
                {
                    TypeIdentifiers = Split(query["typeIdentifiers"]),
                    References = Split(query["references"]).Select(ContentReference.Parse).ToList(),
                    Range = new ItemRange { Start = ToInt(query["start"]), Length = ToInt(query["length"]) }
                };
                foreach (var (name, value) in query)
                    parameters.AllParameters[name] = value;

                QueryRange<IContent> result;
                if (query["query"] == "getchildren")
                {
                    var children = parameters.References.SelectMany(loader.GetChildren<IContent>).ToList();
                    result = new QueryRange<IContent>(children, new ItemRange { Start = 0, End = children.Count, Total = children.Count });
                }
                else
                {
                    var contentQuery = http.RequestServices.GetServices<IContentQuery>()
                        .Where(q => q.Name == query["query"] && q.CanHandleQuery(parameters)).MaxBy(q => q.Rank);
                    if (contentQuery == null)
                        return Results.NotFound();
                    result = contentQuery.ExecuteQuery(parameters);
                }
                var items = result.Items.Select(c => Model<StructureStoreContentDataModel>(http.RequestServices, c, parameters.TypeIdentifiers)).ToList();
                return Results.Json(new { items, result.Range.Start, result.Range.End, result.Range.Total });
            });

            app.MapGet("/episerver/cms/stores/contentdata/{reference}", (string reference, HttpContext http) =>
                ContentReference.TryParse(reference, out var link) && loader.TryGet<IContent>(link, out var content)
                    ? Results.Json(Model<ContentDataStoreModel>(http.RequestServices, content, null))
                    : Results.NotFound());

            app.MapGet("/episerver/cms/stores/approvaldefinition/{reference}", (string reference, HttpContext http) =>
                ContentReference.TryParse(reference, out var link)
                    ? Results.Json(new { CanConfigure = http.RequestServices.GetRequiredService<ApprovalService>().CanConfigureDefinition(link) })
                    : Results.NotFound());

            app.MapGet("/episerver/cms/preview/{reference}", async (string reference, HttpContext http) =>
            {
                if (!ContentReference.TryParse(reference, out var link) || !loader.TryGet<IContent>(link, out var content))
                    return Results.NotFound();
                var template = plugIns.Types.FirstOrDefault(t => typeof(Endpoint).IsAssignableFrom(t)
                    && t.GetCustomAttribute<TemplateDescriptorAttribute>()?.Tags?.Contains(RenderingTags.Preview) == true
                    && t.GetInterfaces().Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IRenderTemplate<>) && i.GetGenericArguments()[0].IsInstanceOfType(content)));
                if (template == null)
                    return Results.NotFound();
                http.Features.Set<IContentRouteFeature>(new ContentRouteFeature(content));
                await ((Endpoint)ActivatorUtilities.CreateInstance(http.RequestServices, template)).RequestDelegate(http);
                return Results.Empty;
            });

            app.MapGet("/link/{reference}", (string reference, ContextMode? mode, UrlResolver resolver) =>
            {
                var url = ContentReference.TryParse(reference, out var link) ? resolver.GetUrl(link, mode ?? ContextMode.Default) : null;
                return url == null ? Results.NotFound() : Results.Redirect(url);
            });

            app.MapPost("/episerver/cms/admin/jobs/{id:guid}", (Guid id, HttpContext http) =>
            {
                var type = plugIns.With<ScheduledPlugInAttribute>()
                    .FirstOrDefault(t => Guid.TryParse(t.GetCustomAttribute<ScheduledPlugInAttribute>().GUID, out var guid) && guid == id);
                return type == null ? Results.NotFound() : Results.Text(((ScheduledJobBase)http.RequestServices.GetRequiredService(type)).Execute());
            });

            return app;
        }

        // The item as the stores answer it: after every transform for its model, with has-children and capabilities.
        private static T Model<T>(IServiceProvider services, IContent content, IEnumerable<string> typeIdentifiers) where T : ContentDataStoreModel, new()
        {
            var model = new T
            {
                ContentLink = content.ContentLink.ToString(), ParentLink = content.ParentLink?.ToString(), Name = content.Name,
                TypeIdentifier = content.GetType().FullName.ToLowerInvariant(),
                Properties = content.GetType().GetProperties().Where(p => p.IsDefined(typeof(DisplayAttribute))).ToDictionary(p => p.Name, p => p.GetValue(content))
            };
            var context = new ModelTransformContext();
            if (model is StructureStoreContentDataModel structure)
            {
                var evaluator = services.GetServices<IHasChildrenEvaluator>().Where(e => e.CanExecute(content, context)).MaxBy(e => e.Rank);
                structure.HasChildren = evaluator?.Execute(content, typeIdentifiers, false, context)
                    ?? services.GetRequiredService<IContentLoader>().GetChildren<IContent>(content.ContentLink).Any();
                structure.Capabilities = services.GetServices<IContentCapability>().Where(c => c.IsCapable(content)).OrderBy(c => c.SortOrder).Select(c => c.Key).ToList();
            }
            foreach (var transform in services.GetServices<IModelTransform>().OrderBy(t => t.Order))
                transform.Transform(content, model, context);
            return model;
        }

        private static IEnumerable<string> TypeIdentifiers(IEnumerable<Type> types) => types?.Select(t => t.FullName.ToLowerInvariant());

        private static string[] Split(string values) => (values ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

        private static int? ToInt(string value) => int.TryParse(value, out var number) ? number : null;
    }
}
