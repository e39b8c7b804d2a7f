/*
 * Serves the edit UI "getpagedchildren" query for DAM listings by fetching one page of assets live
 * from the DAM client instead of from the content store. It accepts only requests whose single
 * type identifier is the media asset type name. When the first referenced item loads as an asset
 * folder, that folder's Parts narrow the request; otherwise parts stays null. Each returned asset
 * gets a mapped identity from the repository, is turned into a metadata DTO by the serializer, and
 * is then converted by the content adapter. Conversion is deferred until the result is enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EPiServer;
using EPiServer.Cms.Shell.UI.Rest.ContentQuery;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.Shell.ContentQuery;
using EPiServer.Shell.Rest;
using EPiServer.Shell.Services.Rest;
using EPiServer.ServiceLocation;
using Microsoft.Extensions.Options;
using Obnetro.Optimizely.ApiClient;
using Obnetro.Optimizely.DamConnector.Content;
using Obnetro.Optimizely.DamConnector.Content.Metadata;
using Obnetro.Optimizely.DamConnector.Settings;

namespace Obnetro.Optimizely.DamConnector.Editing.Queries;

[ServiceConfiguration(typeof(IContentQuery))]
public class ObnetroGetPagedChildrenQuery : IContentQuery
{
    private readonly IObnetroClient _client;
    private readonly IObnetroRepository _obnetroRepository;
    private readonly IObnetroContentAdapter _contentAdapter;
    private readonly IContentLoader _contentLoader;
    private readonly IObnetroMetadataSerializer _metadataSerializer;
    private readonly ObnetroOptions _options;

    public ObnetroGetPagedChildrenQuery(IObnetroClient client, IObnetroRepository obnetroRepository, IObnetroContentAdapter contentAdapter, IContentLoader contentLoader, IObnetroMetadataSerializer metadataSerializer, IOptions<ObnetroOptions> options)
    {
        _client = client;
        _obnetroRepository = obnetroRepository;
        _contentAdapter = contentAdapter;
        _contentLoader = contentLoader;
        _metadataSerializer = metadataSerializer;
        _options = options.Value;
    }

    /// <inheritdoc />
    public string Name => "getpagedchildren";

    /// <inheritdoc />
    public int Rank => 1000;

    /// <inheritdoc />
    public string DisplayName => "Get Paged Children";

    /// <inheritdoc />
    public IEnumerable<string> PlugInAreas => null;

    /// <inheritdoc />
    public int SortOrder => 1000;

    /// <inheritdoc />
    public bool VersionSpecific => false;


    /// <inheritdoc />
    public bool CanHandleQuery(IQueryParameters parameters)
    {
        var contentParameters = parameters as ContentQueryParameters;
        if (contentParameters?.TypeIdentifiers == null)
        {
            return false;
        }

        // The identifier must equal the type's full name, ignoring case. A request that lists more
        // than one type identifier is rejected.
        if (contentParameters.TypeIdentifiers.Count() == 1 && contentParameters.TypeIdentifiers.First().Equals(typeof(ObnetroMediaAsset).ToString(), StringComparison.InvariantCultureIgnoreCase))
        {
            return true;
        }

        return false;
    }

    /// <inheritdoc />
    public QueryRange<IContent>? ExecuteQuery(IQueryParameters parameters)
    {
        var contentParameters = parameters as ContentQueryParameters;
        if (contentParameters == null)
        {
            return null;
        }

        var offset = 0;
        // Without a start or length in the requested range, the page is offset 0 with limit 100.
        long limit = 100;

        if (contentParameters.Range.Start != null)
        {
            offset = contentParameters.Range.Start.Value;
        }

        if (contentParameters.Range.Length != null)
        {
            limit = contentParameters.Range.Length.Value;
        }

        IList<string> parts = null;

        // Only the first reference is used. If it does not load as an asset folder, parts stays
        // null.
        if (contentParameters.References != null && contentParameters.References.Any())
        {
            var parentId = contentParameters.References.First();
            if (_contentLoader.TryGet<ObnetroAssetFolder>(parentId, out var assetFolder))
            {
                parts = assetFolder.Parts;
            }
        }

        // The asynchronous client call is blocked on because ExecuteQuery is synchronous. The
        // empty string means no search text.
        var results = _client.GetAssets(parts, _options.Api.Expand, string.Empty, offset, limit).GetAwaiter().GetResult();

        // A null result becomes an empty range that echoes the requested range.
        if (results == null)
        {
            return new QueryRange<IContent>(Enumerable.Empty<IContent>(), contentParameters.Range);
        }

        // Select is lazy, so identity mapping and conversion happen when the range is enumerated,
        // and again on every enumeration.
        var items = results.Items.Select(asset =>
        {
            var mappedIdentity = _obnetroRepository.GetOrCreateMappedIdentity(asset);
            var metadataDto = _metadataSerializer.MapToAssetMetadataDto(asset);
            return _contentAdapter.ConvertToObnetroMediaAsset(metadataDto, mappedIdentity);
        });

        // End is offset plus limit, clamped to the total. For example, offset 200 and limit 100
        // give End 250 when the total is 250, and End 300 when it is 1000.
        var end = results.TotalCount < offset + (int)limit ? results.TotalCount : offset + (int)limit;
        return new QueryRange<IContent>(items, new ItemRange
        {
            Start = offset, End = end, Total = results.TotalCount,
        });
    }
}
