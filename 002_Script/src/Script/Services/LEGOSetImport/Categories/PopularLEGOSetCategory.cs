/*
 * Fills a set category from the backend's popular-sets query and reuses the base category's paging
 * and settings. When the query asks for complete sets only, the minimum not-missing-part ratio
 * from the settings is sent; otherwise 0 is sent. A refused response throws. The nested factory
 * lets Zenject create instances from initialization data.
 */
using Cysharp.Threading.Tasks;
using Studio.BFF.API;
using Studio.BFF.Model;

namespace Script.Services.LEGOSetImport.Categories
{
    /// <summary>
    /// The sets the backend counts as popular.
    /// </summary>
    public class PopularLEGOSetCategory : DefaultLEGOSetCategory
    {
        public PopularLEGOSetCategory(InitializationData data, ILEGOSetsAPI setsAPI, ILEGOSetSuggestionServiceSettings suggestionServiceSettings) : base(data, setsAPI, suggestionServiceSettings)
        {
        }

        protected override async UniTask<LEGOSetListResponseDTO> GetSetsInternalAsync(int page, int pageSize, LEGOSetQueryParameters param)
        {
            var partNotMissingRatio = param.CompleteFilter ? Settings.MinPartNotMissingRatio : 0f;
            var result = await SetsAPI.GetPopularLEGOSetsAsync(page, pageSize, CategoryName, param.SortType, param.SortOrder, partNotMissingRatio, param.TextFilter);
            result.EnsureSuccessStatusCode();
            return result.Data;
        }

        public new class Factory : Zenject.PlaceholderFactory<InitializationData, PopularLEGOSetCategory>
        {
        }
    }
}
