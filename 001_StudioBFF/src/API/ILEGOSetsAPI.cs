using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.BFF.Model;
using Studio.Common.Client;

namespace Studio.BFF.API
{
    /// <summary>
    /// The backend's set lists, filtered by category, text and the share of parts the user has,
    /// sorted and paged (pages count from 1).
    /// </summary>
    public interface ILEGOSetsAPI
    {
        UniTask<APIResponse<LEGOSetListResponseDTO>> GetLEGOSetsAsync(int page, int pageSize, string categoryName, LEGOSetSortTypeDTO sortType,
            SortOrderDTO sortOrder, float partNotMissingRatio, string textFilter, CancellationToken cancellationToken = default);

        /// <summary>
        /// The signed-in user's own sets; a guest gets 401 as an APIException.
        /// </summary>
        UniTask<APIResponse<LEGOSetListResponseDTO>> GetCollectionLEGOSetsAsync(int page, int pageSize, string categoryName, LEGOSetSortTypeDTO sortType,
            SortOrderDTO sortOrder, float partNotMissingRatio, string textFilter, CancellationToken cancellationToken = default);

        UniTask<APIResponse<LEGOSetCategoriesResponseDTO>> GetLEGOSetCategoriesAsync(CancellationToken cancellationToken = default);

        UniTask<APIResponse<LEGOSetListResponseDTO>> GetPopularLEGOSetsAsync(int page, int pageSize, string categoryName, LEGOSetSortTypeDTO sortType,
            SortOrderDTO sortOrder, float partNotMissingRatio, string textFilter, CancellationToken cancellationToken = default);

        UniTask<APIResponse<LEGOSetListResponseDTO>> GetWantedListLEGOSetsAsync(int page, int pageSize, string categoryName, LEGOSetSortTypeDTO sortType,
            SortOrderDTO sortOrder, float partNotMissingRatio, string textFilter, CancellationToken cancellationToken = default);
    }
}
