/*
 * Each call builds a relative URL, sends it on the named client from the factory, and reads the
 * JSON answer through the shared Get helper. Asset searches either page by offset or scroll. When
 * scrolling, the first call returns a scroll id that each later call passes back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Obnetro.Optimizely.ApiClient.Models;

namespace Obnetro.Optimizely.ApiClient
{
    /// <summary>
    /// Client of the Obnetro DAM REST API v2, over the named HTTP client "Obnetro".
    /// A non-success answer gives null; a connection failure throws.
    /// </summary>
    public class ObnetroClient : IObnetroClient
    {
        private readonly IHttpClientFactory _httpClientFactory;

        public ObnetroClient(IHttpClientFactory httpClientFactory)
        {
            _httpClientFactory = httpClientFactory;
        }

        public async Task<List<ObnetroCategory>> GetCategories(IList<string> parts)
        {
            // Parts are escaped one by one and joined with slashes, so ["a b", "c"] gives
            // "/a%20b/c"; null gives the top level.
            var path = parts == null ? "" : "/" + string.Join("/", parts.Select(Uri.EscapeDataString));
            return (await Get<ObnetroCategoriesResponse>($"v2/categories{path}"))?.Items;
        }

        public Task<ObnetroAssetsResponse> GetAssets(IList<string> parts, string expand, string cursor, int page, long limit = 100)
        {
            // With parts ["x", "y"] and cursor "red" the query is "cat:(x/y) red"; a null cursor
            // leaves "cat:(x/y) ", which Trim cuts; the whole query is escaped once below.
            var query = parts == null ? cursor : $"cat:({string.Join("/", parts)}) {cursor}".Trim();
            return Get<ObnetroAssetsResponse>($"v2/assets/search?query={Uri.EscapeDataString(query ?? "")}&expand={Uri.EscapeDataString(expand)}&offset={page}&limit={limit}");
        }

        public Task<ObnetroAssetsResponse> GetInitialScrollAssets(string expand, long limit)
        {
            return Get<ObnetroAssetsResponse>($"v2/assets/search?scroll=true&expand={Uri.EscapeDataString(expand)}&limit={limit}");
        }

        public Task<ObnetroAssetsResponse> GetAssetsByScrolling(string scrollId, string expand, long limit)
        {
            return Get<ObnetroAssetsResponse>($"v2/assets/search/scroll?scroll_id={Uri.EscapeDataString(scrollId)}&expand={Uri.EscapeDataString(expand)}&limit={limit}");
        }

        private async Task<T> Get<T>(string uri) where T : class
        {
            using var response = await _httpClientFactory.CreateClient("Obnetro").GetAsync(uri);
            // The using disposes the response once the body is read; a non-success status skips
            // reading it.
            return response.IsSuccessStatusCode ? await response.Content.ReadFromJsonAsync<T>() : null;
        }
    }
}
