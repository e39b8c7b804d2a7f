/*
 * Serves Obnetro DAM categories and assets as Optimizely content, with categories as folders and
 * assets as media. Listing a node reads its identity mapping and asks the Obnetro client for
 * subcategories and assets in parallel. It then gets or creates a mapping for each result through
 * ObnetroRepository, which also stores their metadata. Loading a node reads the JSON stored on its
 * mapping, tells an asset from a category by the wa_ id prefix, and hands the DTO to the content
 * adapter. Caching stays off unless ObnetroContentOptions enables it for a type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.ServiceLocation;
using Microsoft.Extensions.Options;
using Obnetro.Optimizely.ApiClient;
using Obnetro.Optimizely.ApiClient.Models;
using Obnetro.Optimizely.DamConnector.Content.Metadata;
using Obnetro.Optimizely.DamConnector.Settings;

namespace Obnetro.Optimizely.DamConnector.Content
{
    public class ObnetroProvider : ContentProvider
    {
        /// <summary>
        /// Provider name placed in every external identifier built in ObnetroRepository.
        /// </summary>
        public const string Key = "obnetro-assets";
        /// <summary>
        /// Prefixed to asset ExternalId values in identifiers, while category ids get no prefix;
        /// this is how asset mappings are told apart from folder mappings.
        /// </summary>
        public const string AssetIdentifierPrefix = "wa_";
        protected Injected<IObnetroClient> ObnetroClient { get; set; }
        protected Injected<IdentityMappingService> IdentityMappingService { get; set; }
        protected Injected<IObnetroContentAdapter> ContentAdapter { get; set; }
        internal Injected<IObnetroRepository> ObnetroRepository { get; set; }
        internal Injected<IObnetroMetadataSerializer> MetaDataSerializer { get; set; }
        protected Injected<IOptions<ObnetroOptions>> Options { get; set; }

        private ObnetroContentOptions ContentOptions => Options.Service.Value.Content;
        private string AssetsCategory => Options.Service.Value.AssetsCategory;

        private string Expand => Options.Service.Value.Api.Expand;

        /// <summary>
        /// Child lists are never cached, so each listing queries Obnetro again.
        /// </summary>
        protected override void SetCacheSettings(ContentReference contentReference, IEnumerable<GetChildrenReferenceResult> children, CacheSettings cacheSettings)
        {
            cacheSettings.CancelCaching = true;
        }

        /// <summary>
        /// Caching starts off with zero sliding expiration and is turned back on only for folders
        /// or media whose option is enabled, with a fixed expiry time. For example, media caching
        /// with a 10 minute duration keeps an asset until now plus 10 minutes, while a folder stays
        /// uncached when folder caching is off.
        /// </summary>
        protected override void SetCacheSettings(IContent content, CacheSettings cacheSettings)
        {
            cacheSettings.CancelCaching = true;
            cacheSettings.SlidingExpiration = TimeSpan.Zero;

            if (ContentOptions.IsFolderCachingEnabled && content is ObnetroAssetFolder)
            {
                cacheSettings.CancelCaching = false;
                cacheSettings.AbsoluteExpiration = DateTime.Now.Add(ContentOptions.FolderCacheDuration);
            }

            if (ContentOptions.IsMediaCachingEnabled && content is ObnetroMediaAsset)
            {
                cacheSettings.CancelCaching = false;
                cacheSettings.AbsoluteExpiration = DateTime.Now.Add(ContentOptions.MediaCacheDuration);
            }
        }

        protected override IContent LoadContent(ContentReference contentLink, ILanguageSelector languageSelector)
        {
            // A link with no identity mapping does not belong to this provider, so null is
            // returned.
            var mappedIdentity = IdentityMappingService.Service.Get(contentLink);

            if (mappedIdentity == null)
            {
                return null;
            }

            // The second path segment is the id passed to ConstructExternalIdentifier. An asset
            // with ExternalId "abc" gives "wa_abc" here, while a category id carries no prefix.
            if (mappedIdentity.ExternalIdentifier.Segments[1].StartsWith(AssetIdentifierPrefix))
            {
                var assetMetadataDto = MetaDataSerializer.Service.DeserializeAssetMetadata(mappedIdentity.Metadata);

                return ContentAdapter.Service.ConvertToObnetroMediaAsset(assetMetadataDto, mappedIdentity);
            }

            var categoryMetadataDto = MetaDataSerializer.Service.DeserializeCategoryMetadata(mappedIdentity.Metadata);

            return ContentAdapter.Service.ConvertToObnetroAssetFolder(categoryMetadataDto);
        }

        protected override IList<GetChildrenReferenceResult> LoadChildrenReferencesAndTypes(ContentReference contentLink, string languageId, out bool languageSpecific)
        {
            // Children are the same for all languages.
            languageSpecific = false;
            // Stays null when the link has no mapping and no AssetsCategory is set; the null is
            // then passed to the client as is.
            List<string> categoryParts = null;

            var mappedIdentity = IdentityMappingService.Service.Get(contentLink);

            if (mappedIdentity != null)
            {
                if (mappedIdentity.ExternalIdentifier.Segments[1].StartsWith(AssetIdentifierPrefix))
                {
                    // Assets have no children.
                    return new List<GetChildrenReferenceResult>(0);
                }

                // The category's stored Parts select what to fetch; null metadata leaves them
                // null.
                categoryParts = MetaDataSerializer.Service.DeserializeCategoryMetadata(mappedIdentity.Metadata)?.Parts;
            }
            else if (!string.IsNullOrEmpty(AssetsCategory))
            {
                // A link with no mapping starts from the configured AssetsCategory.
                categoryParts = new() { AssetsCategory };
            }

            // Both requests start before either is awaited, and Task.WaitAll blocks this
            // synchronous override until both finish; a failed request surfaces as an
            // AggregateException.
            var tCats = ObnetroClient.Service.GetCategories(categoryParts);
            // Only the first page is requested, with an empty cursor and page 0, so later pages
            // are not listed.
            var tAssets = ObnetroClient.Service.GetAssets(categoryParts, Expand, cursor: "", page: 0);

            Task.WaitAll(tCats, tAssets);

            // Getting or creating each mapping also stores its metadata when that metadata is
            // empty or stale, so a later LoadContent finds JSON to deserialize.
            var folders = tCats.Result?.Select(category => {
                var mappedIdentity = ObnetroRepository.Service.GetOrCreateMappedIdentity(category);
                return new GetChildrenReferenceResult() { ContentLink = mappedIdentity.ContentLink, ModelType = typeof(ObnetroAssetFolder) };
            }) ?? Enumerable.Empty<GetChildrenReferenceResult>();

            // Assets are marked as leaf nodes and typed as media.
            var assets = tAssets.Result?.Items?.Select(asset =>
            {
                var mappedIdentity = ObnetroRepository.Service.GetOrCreateMappedIdentity(asset);
                return new GetChildrenReferenceResult() { ContentLink = mappedIdentity.ContentLink, IsLeafNode = true, ModelType = typeof(ObnetroMediaAsset) };
            }) ?? Enumerable.Empty<GetChildrenReferenceResult>();

            // Folders come before assets in the returned list.
            return folders.Union(assets).ToList();
        }

        /// <summary>
        /// Builds the same folder entry as the category lambda in LoadChildrenReferencesAndTypes.
        /// </summary>
        GetChildrenReferenceResult GetFolder(ObnetroCategory category)
        {
            var mappedIdentity = ObnetroRepository.Service.GetOrCreateMappedIdentity(category);
            return new GetChildrenReferenceResult() { ContentLink = mappedIdentity.ContentLink, ModelType = typeof(ObnetroAssetFolder) };
        }

        /// <summary>
        /// Builds the same leaf media entry as the asset lambda in LoadChildrenReferencesAndTypes.
        /// </summary>
        GetChildrenReferenceResult GetAsset(ObnetroAsset asset)
        {
            var mappedIdentity = ObnetroRepository.Service.GetOrCreateMappedIdentity(asset);
            return new GetChildrenReferenceResult() { ContentLink = mappedIdentity.ContentLink, IsLeafNode = true, ModelType = typeof(ObnetroMediaAsset) };
        }
    }
}
