using System.Collections.Generic;
using System.Threading.Tasks;
using Obnetro.Optimizely.ApiClient.Models;

namespace Obnetro.Optimizely.ApiClient
{
    public interface IObnetroClient
    {
        /// <summary>
        /// The categories directly under the category path; null parts gives the top level.
        /// </summary>
        Task<List<ObnetroCategory>> GetCategories(IList<string> parts);

        /// <summary>
        /// A page of the assets in the category path (all assets for null parts) that match the search text.
        /// </summary>
        Task<ObnetroAssetsResponse> GetAssets(IList<string> parts, string expand, string cursor, int page, long limit = 100);

        Task<ObnetroAssetsResponse> GetInitialScrollAssets(string expand, long limit);

        Task<ObnetroAssetsResponse> GetAssetsByScrolling(string scrollId, string expand, long limit);
    }
}
