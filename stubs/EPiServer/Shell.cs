// Stand-in for Optimizely CMS 12: the edit UI's declarations (descriptors, components, modules), its stores' models,
// transforms, capabilities and queries, approvals and scheduled jobs.
using System.Collections.Specialized;
using EPiServer.Core;
using EPiServer.Shell.Services.Rest;

namespace EPiServer.Shell
{
    [AttributeUsage(AttributeTargets.Class)]
    public class UIDescriptorRegistrationAttribute : Attribute { }

    public class UIDescriptor<T>
    {
        public UIDescriptor() { }

        public UIDescriptor(string iconClass) => IconClass = iconClass;

        public string IconClass { get; set; }
        public bool IsPrimaryType { get; set; }
        public IEnumerable<Type> ContainerTypes { get; set; }
        public SortColumn SortKey { get; set; }
        public IEnumerable<string> DisabledViews { get; set; }
        public string DefaultView { get; set; }
        public bool EnableStickyView { get; set; }
    }

    public interface IContentRepositoryDescriptor
    {
        string Key { get; }
        string Name { get; }
        IEnumerable<ContentReference> Roots { get; }
        IEnumerable<Type> ContainedTypes { get; }
        IEnumerable<Type> MainNavigationTypes { get; }
        IEnumerable<Type> LinkableTypes { get; }
        IEnumerable<Type> CreatableTypes { get; }
        string SearchArea { get; }
        IEnumerable<string> MainViews { get; }
    }

    public abstract class ContentRepositoryDescriptorBase : IContentRepositoryDescriptor
    {
        public abstract string Key { get; }
        public abstract string Name { get; }
        public virtual IEnumerable<ContentReference> Roots => Enumerable.Empty<ContentReference>();
        public virtual IEnumerable<Type> ContainedTypes => Enumerable.Empty<Type>();
        public virtual IEnumerable<Type> MainNavigationTypes => Enumerable.Empty<Type>();
        public virtual IEnumerable<Type> LinkableTypes => Enumerable.Empty<Type>();
        public virtual IEnumerable<Type> CreatableTypes => Enumerable.Empty<Type>();
        public virtual string SearchArea => null;
        public virtual IEnumerable<string> MainViews => Enumerable.Empty<string>();
    }
}

namespace EPiServer.Shell.ViewComposition
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ComponentAttribute : Attribute { }

    public class Setting
    {
        public Setting(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }
        public object Value { get; }
    }

    public abstract class ComponentDefinitionBase
    {
        protected ComponentDefinitionBase(string widgetType) => WidgetType = widgetType;

        public string WidgetType { get; }
        public string[] Categories { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public int SortOrder { get; set; }
        public string[] PlugInAreas { get; set; }
        public IList<Setting> Settings { get; } = new List<Setting>();
    }
}

namespace EPiServer.Shell.Modules
{
    public class ModuleDetails
    {
        public string Name { get; set; }
    }

    public class ProtectedModuleOptions
    {
        public IList<ModuleDetails> Items { get; } = new List<ModuleDetails>();
    }
}

namespace EPiServer.Shell.ObjectEditing
{
    public class ExtendedMetadata
    {
        public Type ContainerType { get; set; }
        public IDictionary<string, object> EditorConfiguration { get; } = new Dictionary<string, object>();
    }
}

namespace EPiServer.Shell.ObjectEditing.EditorDescriptors
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class EditorDescriptorRegistrationAttribute : Attribute
    {
        public Type TargetType { get; set; }
        public string UIHint { get; set; }
    }

    public class EditorDescriptor
    {
        /// <summary>
        /// Empty body: overrides get nothing from calling the base, whereas Optimizely's
        /// EditorDescriptor copies its own editor settings, such as the client editing class, onto
        /// the metadata.
        /// </summary>
        public virtual void ModifyMetadata(ExtendedMetadata metadata, IEnumerable<Attribute> attributes) { }
    }
}

namespace EPiServer.Shell.Services.Rest
{
    public class SortColumn
    {
        public string ColumnName { get; set; }
    }

    public class ItemRange
    {
        public int? Start { get; set; }
        public int? End { get; set; }
        public int? Total { get; set; }
        public int? Length { get; set; }
    }

    public interface IQueryParameters
    {
        NameValueCollection AllParameters { get; }
    }
}

namespace EPiServer.Shell.Rest
{
    public class QueryRange<T>
    {
        public QueryRange(IEnumerable<T> items, ItemRange range)
        {
            Items = items;
            Range = range;
        }

        public IEnumerable<T> Items { get; }
        public ItemRange Range { get; }
    }
}

namespace EPiServer.Shell.ContentQuery
{
    public interface IContentQuery
    {
        string Name { get; }
        int Rank { get; }
        string DisplayName { get; }
        IEnumerable<string> PlugInAreas { get; }
        int SortOrder { get; }
        bool VersionSpecific { get; }
        bool CanHandleQuery(IQueryParameters parameters);
        Rest.QueryRange<IContent> ExecuteQuery(IQueryParameters parameters);
    }
}

namespace EPiServer.Cms.Shell
{
    public static class CmsViewNames
    {
        public const string FormEditView = "formedit";
    }
}

namespace EPiServer.Cms.Shell.UI.CompositeViews.Internal
{
    public static class MediaView
    {
        public const string ViewName = "/episerver/cms/mediaview";
    }
}

namespace EPiServer.Cms.Shell.UI.Rest.ContentQuery
{
    public class ContentQueryParameters : IQueryParameters
    {
        public NameValueCollection AllParameters { get; set; } = new();
        public IEnumerable<string> TypeIdentifiers { get; set; }
        public IEnumerable<ContentReference> References { get; set; }
        public ItemRange Range { get; set; } = new();
    }
}

namespace EPiServer.Cms.Shell.UI.Rest.Models
{
    public class ContentDataStoreModel
    {
        public string ContentLink { get; set; }
        public string ParentLink { get; set; }
        public string Name { get; set; }
        public string TypeIdentifier { get; set; }
        public string DownloadUrl { get; set; }
        public string PublicUrl { get; set; }
        public IDictionary<string, object> Properties { get; set; }
    }

    public class StructureStoreContentDataModel : ContentDataStoreModel
    {
        public string ThumbnailUrl { get; set; }
        public bool HasChildren { get; set; }
        public IList<string> Capabilities { get; set; }
    }
}

namespace EPiServer.Cms.Shell.UI.Rest.Models.Transforms
{
    public enum TransformOrder { }

    public interface IModelTransformContext { }

    public interface IModelTransform
    {
        TransformOrder Order { get; }
        void Transform(IContent source, object target, IModelTransformContext context);
    }

    // Runs on the models of type T.
    public abstract class TransformBase<T> : IModelTransform
    {
        public abstract TransformOrder Order { get; }

        public abstract void TransformInstance(IContent source, T target, IModelTransformContext context);

        public void Transform(IContent source, object target, IModelTransformContext context)
        {
            if (target is T model)
                TransformInstance(source, model, context);
        }
    }
}

namespace EPiServer.Cms.Shell.UI.Rest.Models.Transforms.Internal
{
    public interface IHasChildrenEvaluator
    {
        int Rank { get; }
        bool CanExecute(IContent content, IModelTransformContext context);
        bool Execute(IContent content, IEnumerable<string> typeIdentifiers, bool allLanguages, IModelTransformContext context);
    }
}

namespace EPiServer.Cms.Shell.UI.Rest.Capabilities
{
    public interface IContentCapability
    {
        string Key { get; }
        int SortOrder { get; }
        bool IsCapable(IContent content);
    }
}

namespace EPiServer.Approvals
{
    public interface IApprovalDefinitionRepository { }
    public interface IApprovalDefinitionVersionRepository { }
    public interface IApprovalRepository { }
    public interface IApprovalEngine { }

    // The stand-in's approval store: it keeps no definitions.
    internal class ApprovalStore : IApprovalDefinitionRepository, IApprovalDefinitionVersionRepository, IApprovalRepository, IApprovalEngine { }
}

namespace EPiServer.Notification
{
    public class QueryableNotificationUserService { }
}

namespace EPiServer.Cms.Shell.Service.Internal
{
    public class ContentLoaderService { }
}

namespace EPiServer.Cms.Shell.UI.Rest.Approvals.Internal
{
    using EPiServer.Approvals;
    using EPiServer.Cms.Shell.Service.Internal;
    using EPiServer.Notification;
    using EPiServer.Security;
    using EPiServer.ServiceLocation;
    using EPiServer.Web;

    public class ApprovalService
    {
        /// <summary>
        /// Every argument is dropped and nothing is stored; Optimizely's service keeps them to load
        /// approval definitions, users and content.
        /// </summary>
        public ApprovalService(IApprovalDefinitionRepository approvalDefinitionRepository,
            IApprovalDefinitionVersionRepository approvalDefinitionVersionRepository, QueryableNotificationUserService userService,
            ContentLoaderService contentLoaderService, IApprovalRepository approvalRepository, IApprovalEngine approvalEngine,
            ServiceAccessor<SiteDefinition> siteDefinition, SecurityEntityProvider securityEntityProvider)
        {
        }

        /// <summary>
        /// True for any content link, null included, and for any user; Optimizely's answer depends
        /// on the content and on the current user's access rights.
        /// </summary>
        public virtual bool CanConfigureDefinition(ContentReference contentLink) => true;
    }
}

namespace EPiServer.PlugIn
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ScheduledPlugInAttribute : Attribute
    {
        public string DisplayName { get; set; }
        public string GUID { get; set; }
        public string Description { get; set; }
        public int SortIndex { get; set; }
    }
}

namespace EPiServer.Scheduler
{
    public abstract class ScheduledJobBase
    {
        public bool IsStoppable { get; protected set; }

        public abstract string Execute();

        public virtual void Stop() { }
    }
}
