/*
 * Fills a set category from the user's wanted list on the backend, using the same complete-set
 * ratio rule as the popular category. An unauthorized reply (status 401) becomes an empty page
 * instead of an error, so a guest sees no sets. Any other refusal throws.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Studio.BFF.API;
using Studio.BFF.Model;

namespace Script.Services.LEGOSetImport.Categories
{
    /// <summary>
    /// The sets on the signed-in user's wanted list; none for a guest.
    /// </summary>
    public class WantedListLEGOSetCategory : DefaultLEGOSetCategory
    {
        public WantedListLEGOSetCategory(InitializationData data, ILEGOSetsAPI setsAPI, ILEGOSetSuggestionServiceSettings suggestionServiceSettings) : base(data, setsAPI, suggestionServiceSettings)
        {
        }

        protected override async UniTask<LEGOSetListResponseDTO> GetSetsInternalAsync(int page, int pageSize, LEGOSetQueryParameters param)
        {
            var partNotMissingRatio = param.CompleteFilter ? Settings.MinPartNotMissingRatio : 0f;
            var result = await SetsAPI.GetWantedListLEGOSetsAsync(page, pageSize, CategoryName, param.SortType, param.SortOrder, partNotMissingRatio, param.TextFilter);
            if (result.StatusCode == 401)
            {
                // Zero counts and an empty list make an empty page, not null, so the base category
                // handles it like any other result.
                return new LEGOSetListResponseDTO(0, 0, new List<LEGOSetInfoDTO>());
            }

            result.EnsureSuccessStatusCode();
            return result.Data;
        }

        public new class Factory : Zenject.PlaceholderFactory<InitializationData, WantedListLEGOSetCategory>
        {
        }
    }
}
