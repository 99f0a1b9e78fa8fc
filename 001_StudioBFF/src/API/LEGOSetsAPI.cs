/*
 * Queries sets through the shared Query helper: the full list, the collection, popular sets and
 * wanted sets. It also fetches the set categories. Every call is an authorized GET through
 * BFFApiClient.SendAsync, and only the collection query acts on the response before returning it.
 */
using System;
using System.Globalization;
using System.Net.Http;
using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.BFF.Model;
using Studio.Common.Client;

namespace Studio.BFF.API
{
    /// <summary>
    /// ILEGOSetsAPI over the backend's set routes, sent with the access token.
    /// </summary>
    public class LEGOSetsAPI : BFFApiClient, ILEGOSetsAPI
    {
        public LEGOSetsAPI(StudioBFFAPIConfigurationWithToken configuration) : base(configuration)
        {
        }

        public UniTask<APIResponse<LEGOSetListResponseDTO>> GetLEGOSetsAsync(int page, int pageSize, string categoryName, LEGOSetSortTypeDTO sortType,
            SortOrderDTO sortOrder, float partNotMissingRatio, string textFilter, CancellationToken cancellationToken = default)
        {
            // Query supplies the leading "?" and all the filters.
            return SendAsync<LEGOSetListResponseDTO>(HttpMethod.Get,
                "sets" + Query(page, pageSize, categoryName, sortType, sortOrder, partNotMissingRatio, textFilter), null, true, cancellationToken);
        }

        /// <summary>
        /// The only async method here: it awaits the reply and calls EnsureSuccessStatusCode on it
        /// before returning. The other queries return whatever SendAsync produces.
        /// </summary>
        public async UniTask<APIResponse<LEGOSetListResponseDTO>> GetCollectionLEGOSetsAsync(int page, int pageSize, string categoryName, LEGOSetSortTypeDTO sortType,
            SortOrderDTO sortOrder, float partNotMissingRatio, string textFilter, CancellationToken cancellationToken = default)
        {
            var response = await SendAsync<LEGOSetListResponseDTO>(HttpMethod.Get,
                "sets/collection" + Query(page, pageSize, categoryName, sortType, sortOrder, partNotMissingRatio, textFilter), null, true, cancellationToken);
            response.EnsureSuccessStatusCode();
            return response;
        }

        /// <summary>
        /// The only set call here with no paging or filters.
        /// </summary>
        public UniTask<APIResponse<LEGOSetCategoriesResponseDTO>> GetLEGOSetCategoriesAsync(CancellationToken cancellationToken = default)
        {
            return SendAsync<LEGOSetCategoriesResponseDTO>(HttpMethod.Get, "sets/categories", null, true, cancellationToken);
        }

        public UniTask<APIResponse<LEGOSetListResponseDTO>> GetPopularLEGOSetsAsync(int page, int pageSize, string categoryName, LEGOSetSortTypeDTO sortType,
            SortOrderDTO sortOrder, float partNotMissingRatio, string textFilter, CancellationToken cancellationToken = default)
        {
            return SendAsync<LEGOSetListResponseDTO>(HttpMethod.Get,
                "sets/popular" + Query(page, pageSize, categoryName, sortType, sortOrder, partNotMissingRatio, textFilter), null, true, cancellationToken);
        }

        public UniTask<APIResponse<LEGOSetListResponseDTO>> GetWantedListLEGOSetsAsync(int page, int pageSize, string categoryName, LEGOSetSortTypeDTO sortType,
            SortOrderDTO sortOrder, float partNotMissingRatio, string textFilter, CancellationToken cancellationToken = default)
        {
            return SendAsync<LEGOSetListResponseDTO>(HttpMethod.Get,
                "sets/wanted" + Query(page, pageSize, categoryName, sortType, sortOrder, partNotMissingRatio, textFilter), null, true, cancellationToken);
        }

        /// <summary>
        /// Builds the shared query. sortType goes through Json.NET, so any converter set on its
        /// enum applies: a JSON string comes out quoted and Trim('"') drops the quotes, while a
        /// plain number has none. sortOrder uses ToString instead and gives the member name.
        /// </summary>
        private static string Query(int page, int pageSize, string categoryName, LEGOSetSortTypeDTO sortType, SortOrderDTO sortOrder,
            float partNotMissingRatio, string textFilter)
        {
            // The ratio uses invariant culture, so 0.5f is always "0.5", never "0,5" under a
            // comma-decimal culture. A null category or text filter becomes an empty value;
            // non-null ones are escaped.
            return $"?page={page}&pageSize={pageSize}&category={Uri.EscapeDataString(categoryName ?? "")}&sortType={Newtonsoft.Json.JsonConvert.SerializeObject(sortType).Trim('"')}&sortOrder={sortOrder}" +
                   $"&partNotMissingRatio={partNotMissingRatio.ToString(CultureInfo.InvariantCulture)}&textFilter={Uri.EscapeDataString(textFilter ?? "")}";
        }
    }
}
