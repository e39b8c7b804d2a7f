/*
 * Finds or creates the identity mapping for an Obnetro category or asset and keeps the JSON
 * metadata stored on it current. Each method builds the external identifier from
 * ObnetroProvider.Key and the id, with asset ids prefixed wa_. It then reads the mapping and
 * writes fresh metadata through the serializer. After each write it removes the cached content for
 * that link, so the next load reads the new data. ObnetroProvider calls these methods while
 * listing children, and its LoadContent later reads what they saved.
 */
using System;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Framework.Cache;
using Microsoft.Extensions.Options;
using Obnetro.Optimizely.ApiClient.Models;
using Obnetro.Optimizely.DamConnector.Content.Metadata;
using Obnetro.Optimizely.DamConnector.Settings;

namespace Obnetro.Optimizely.DamConnector.Content
{
    internal class ObnetroRepository : IObnetroRepository
    {
        private readonly IdentityMappingService _identityService;
        private readonly IOptions<ObnetroOptions> _options;
        private readonly IObnetroMetadataSerializer _serializer;
        private readonly ISynchronizedObjectInstanceCache _cache;
        private readonly IContentCacheKeyCreator _cacheKeyCreator;

        public ObnetroRepository(IdentityMappingService identityService,
            IOptions<ObnetroOptions> options,
            IObnetroMetadataSerializer serializer,
            ISynchronizedObjectInstanceCache cache,
            IContentCacheKeyCreator cacheKeyCreator)
        {
            _identityService = identityService;
            _options = options;
            _serializer = serializer;
            _cache = cache;
            _cacheKeyCreator = cacheKeyCreator;
        }

        public MappedIdentity GetOrCreateMappedIdentity(ObnetroCategory obnetroCategory)
        {
            // Categories use their Id with no prefix, which keeps them apart from wa_ asset ids.
            var externalId = MappedIdentity.ConstructExternalIdentifier(ObnetroProvider.Key, obnetroCategory.Id);

            // A plain lookup comes first; the call with true then creates the mapping when none
            // exists or its content link is empty.
            var mappedIdentity= _identityService.Get(externalId);

            if (ContentReference.IsNullOrEmpty(mappedIdentity?.ContentLink))
            {
                mappedIdentity = _identityService.Get(externalId, true);
            }

            // Because && binds tighter than ||, metadata is rewritten when it is empty or when
            // Saved is older than MetadataSyncInterval. Example: with a 1 hour interval, Saved 2
            // hours ago means a rewrite, while Saved 30 minutes ago with metadata present keeps
            // it. A null Saved with metadata present never triggers a rewrite.
            if (mappedIdentity.Saved.HasValue && mappedIdentity.Saved < DateTime.Now.Subtract(_options.Value.Content.MetadataSyncInterval)
                || string.IsNullOrEmpty(mappedIdentity.Metadata))
            {
                // Keyed by ContentGuid, the new category JSON replaces what was stored.
                _identityService.SaveMetadata(mappedIdentity.ContentGuid, _serializer.SerializeCategoryMetadata(obnetroCategory));

                var cacheKey = _cacheKeyCreator.CreateCommonCacheKey(mappedIdentity.ContentLink);
                // Without this removal, a cached folder would keep serving the old metadata until
                // it expires.
                _cache.Remove(cacheKey);
            }

            return mappedIdentity;
        }

        public MappedIdentity GetOrCreateMappedIdentity(ObnetroAsset obnetroAsset)
        {
            // Keyed on ExternalId, not Id, with the wa_ prefix that ObnetroProvider checks to
            // recognise assets.
            var assetExternalClientId = $"{ObnetroProvider.AssetIdentifierPrefix}{obnetroAsset.ExternalId}";

            var externalId = MappedIdentity.ConstructExternalIdentifier(ObnetroProvider.Key, assetExternalClientId);

            var mappedIdentity = _identityService.Get(externalId);

            if (ContentReference.IsNullOrEmpty(mappedIdentity?.ContentLink))
            {
                mappedIdentity = _identityService.Get(externalId, true);
            }

            // Uses the same refresh rule as the category overload, but writes asset JSON.
            if (mappedIdentity.Saved.HasValue && mappedIdentity.Saved < DateTime.Now.Subtract(_options.Value.Content.MetadataSyncInterval)
                || string.IsNullOrEmpty(mappedIdentity.Metadata))
            {
                _identityService.SaveMetadata(mappedIdentity.ContentGuid, _serializer.SerializeAssetMetadata(obnetroAsset));

                var cacheKey = _cacheKeyCreator.CreateCommonCacheKey(mappedIdentity.ContentLink);
                _cache.Remove(cacheKey);
            }

            return mappedIdentity;
        }

        /// <summary>
        /// Unlike GetOrCreateMappedIdentity, this never creates a mapping, and it rewrites metadata
        /// whenever a mapping exists, regardless of age. The result tells whether a write happened.
        /// </summary>
        public bool UpdateMappedIdentityIfExists(ObnetroAsset obnetroAsset)
        {
            var assetExternalClientId = $"{ObnetroProvider.AssetIdentifierPrefix}{obnetroAsset.ExternalId}";

            var externalId = MappedIdentity.ConstructExternalIdentifier(ObnetroProvider.Key, assetExternalClientId);

            var mappedIdentity = _identityService.Get(externalId);

            if (ContentReference.IsNullOrEmpty(mappedIdentity?.ContentLink))
            {
                return false;
            }

            _identityService.SaveMetadata(mappedIdentity.ContentGuid, _serializer.SerializeAssetMetadata(obnetroAsset));

            var cacheKey = _cacheKeyCreator.CreateCommonCacheKey(mappedIdentity.ContentLink);
            _cache.Remove(cacheKey);

            return true;
        }
    }
}
