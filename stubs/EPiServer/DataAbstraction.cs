// Stand-in for Optimizely CMS 12: identity mapping of external content, content types and the content factory.
using System.Collections.Concurrent;
using EPiServer.Core;
using EPiServer.DataAbstraction;

namespace EPiServer.DataAbstraction
{
    public class MappedIdentity
    {
        public ContentReference ContentLink { get; internal set; }
        public Guid ContentGuid { get; internal set; }
        public Uri ExternalIdentifier { get; internal set; }
        public string Metadata { get; internal set; }
        public DateTime? Saved { get; internal set; }

        public static Uri ConstructExternalIdentifier(string providerName, string providerUniqueId) =>
            new($"epi.extid://{providerName}/{providerUniqueId}");
    }

    // Keeps the mapping between external identifiers and content references in memory.
    public class IdentityMappingService
    {
        private readonly ConcurrentDictionary<Uri, MappedIdentity> _byExternalId = new();
        private int _lastId;

        public MappedIdentity Get(Uri externalIdentifier, bool createMissingMapping = false)
        {
            if (!createMissingMapping)
                return _byExternalId.GetValueOrDefault(externalIdentifier);
            return _byExternalId.GetOrAdd(externalIdentifier, uri => new MappedIdentity
            {
                ExternalIdentifier = uri,
                ContentLink = new ContentReference(Interlocked.Increment(ref _lastId), 0, uri.Host),
                ContentGuid = Guid.NewGuid()
            });
        }

        public MappedIdentity Get(ContentReference contentLink) =>
            _byExternalId.Values.FirstOrDefault(m => m.ContentLink.Equals(contentLink));

        public void SaveMetadata(Guid contentGuid, string metadata)
        {
            var identity = _byExternalId.Values.First(m => m.ContentGuid == contentGuid);
            identity.Metadata = metadata;
            identity.Saved = DateTime.Now;
        }
    }

    public class ContentType
    {
        public Type ModelType { get; set; }
    }

    public abstract class ContentTypeRepository
    {
        public abstract ContentType Load(Type modelType);
    }
}

namespace EPiServer.DataAbstraction.Internal
{
    public class DefaultContentTypeRepository : ContentTypeRepository
    {
        /// <summary>
        /// Any model type gives a new ContentType with only ModelType filled in, unregistered ones
        /// too; Optimizely's repository looks up a registered content type, with its ID and name.
        /// </summary>
        public override ContentType Load(Type modelType) => new() { ModelType = modelType };
    }
}

namespace EPiServer.Construction
{
    public class BuildingContext
    {
        public BuildingContext(ContentType contentType) => ContentType = contentType;

        public ContentType ContentType { get; }
        public IContent Parent { get; set; }
    }
}

namespace EPiServer.Construction.Internal
{
    // Makes an instance of the content type's model type under the context's parent.
    public class ContentFactory
    {
        public virtual IContent CreateContent(ContentType contentType, BuildingContext context)
        {
            // Only the model type is instantiated, so it needs a public parameterless constructor
            // or Activator throws; no content type ID or property defaults are set, unlike
            // Optimizely's factory.
            var content = (IContent)Activator.CreateInstance(contentType.ModelType);
            content.ParentLink = context.Parent?.ContentLink;
            return content;
        }
    }
}
