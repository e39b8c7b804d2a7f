/*
 * Serves the "searchwidenassets" free-text search in the edit UI by querying the DAM live.
 * CanHandleQuery accepts any parameters. ExecuteQuery returns null for non-content parameters and
 * an empty range when the query text is blank. An optional currentFolderRef parameter narrows the
 * search to that folder's Parts. Results go through the same pipeline as paged children: mapped
 * identity, metadata DTO, then content adapter conversion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using EPiServer;
using EPiServer.Cms.Shell.UI.Rest.ContentQuery;
using EPiServer.Core;
using EPiServer.DataAbstraction;
using EPiServer.ServiceLocation;
using EPiServer.Shell.ContentQuery;
using EPiServer.Shell.Rest;
using EPiServer.Shell.Services.Rest;
using Microsoft.Extensions.Options;
using Obnetro.Optimizely.ApiClient;
using Obnetro.Optimizely.DamConnector.Content;
using Obnetro.Optimizely.DamConnector.Content.Metadata;
using Obnetro.Optimizely.DamConnector.Settings;

namespace Obnetro.Optimizely.DamConnector.Editing.Queries;

[ServiceConfiguration(typeof(IContentQuery))]
public class ObnetroSearchAssetsQuery : IContentQuery
{
    private readonly IObnetroClient _client;
    private readonly IObnetroContentAdapter _contentAdapter;
    private readonly IObnetroRepository _obnetroRepository;
    private readonly IContentLoader _contentLoader;
    private readonly IObnetroMetadataSerializer _serializer;
    private readonly ObnetroOptions _options;

    public ObnetroSearchAssetsQuery(IObnetroClient client, IObnetroContentAdapter contentAdapter, IObnetroRepository obnetroRepository, IContentLoader contentLoader, IObnetroMetadataSerializer serializer, IOptions<ObnetroOptions> options)
    {
        _client = client;
        _contentAdapter = contentAdapter;
        _obnetroRepository = obnetroRepository;
        _contentLoader = contentLoader;
        _serializer = serializer;
        _options = options.Value;
    }

    /// <inheritdoc />
    public string Name => "searchwidenassets";

    /// <inheritdoc />
    public int Rank => 1000;

    /// <inheritdoc />
    public string DisplayName => "Search Obnetro Assets";

    /// <inheritdoc />
    public IEnumerable<string> PlugInAreas => null;

    /// <inheritdoc />
    public int SortOrder => 1000;

    /// <inheritdoc />
    public bool VersionSpecific => false;

    /// <inheritdoc />
    public bool CanHandleQuery(IQueryParameters parameters)
    {
        // No parameters are checked here, so any request routed to this query is accepted.
        return true;
    }

    /// <inheritdoc />
    public QueryRange<IContent>? ExecuteQuery(IQueryParameters parameters)
    {
        var contentParameters = parameters as ContentQueryParameters;
        if (contentParameters == null)
        {
            return null;
        }

        // The text is HTML-decoded before use, so "&amp;" reaches the DAM as "&".
        var queryText = HttpUtility.HtmlDecode(parameters.AllParameters["queryText"]);

        // Blank search text returns nothing instead of listing every asset.
        if (string.IsNullOrEmpty(queryText))
        {
            return new QueryRange<IContent>(Enumerable.Empty<IContent>(), contentParameters.Range);
        }

        var offset = 0;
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
        // All three steps must succeed: the parameter is present, it parses as a content
        // reference, and it loads as an asset folder. Otherwise parts stays null.
        var currentFolderRef = contentParameters.AllParameters["currentFolderRef"];
        if (currentFolderRef != null && ContentReference.TryParse(currentFolderRef, out var folderRef) && _contentLoader.TryGet<ObnetroAssetFolder>(folderRef, out var assetFolder))
        {
            parts = assetFolder.Parts;
        }

        // The call is blocked on synchronously, and the decoded text is passed as the search term.
        var results = _client.GetAssets(parts, _options.Api.Expand, queryText, offset, limit).GetAwaiter().GetResult();

        if (results == null)
        {
            return new QueryRange<IContent>(Enumerable.Empty<IContent>(), contentParameters.Range);
        }

        // Conversion is lazy and is repeated each time the range is enumerated.
        var items = results.Items.Select(asset =>
        {
            var mappedIdentity = _obnetroRepository.GetOrCreateMappedIdentity(asset);
            var metadataDto = _serializer.MapToAssetMetadataDto(asset);
            return _contentAdapter.ConvertToObnetroMediaAsset(metadataDto, mappedIdentity);
        });

        // End is clamped to the total. For example, offset 0 and limit 100 with 40 matches give
        // End 40.
        var end = results.TotalCount < offset + (int)limit ? results.TotalCount : offset + (int)limit;
        return new QueryRange<IContent>(items, new ItemRange
        {
            Start = offset, End = end, Total = results.TotalCount,
        });
    }
}
