/*
 * Lists sets through the collection endpoint instead of the catalog one, reusing the base mapping
 * in GetSetsAsync. An unauthorized reply becomes an empty page, and any other API error is
 * rethrown.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Studio.BFF.API;
using Studio.BFF.Model;
using Studio.Common.Client;

namespace Script.Services.LEGOSetImport.Categories
{
    public class MyCollectionLEGOSetCategory : DefaultLEGOSetCategory
    {
        public MyCollectionLEGOSetCategory(InitializationData data, ILEGOSetsAPI setsAPI, ILEGOSetSuggestionServiceSettings suggestionServiceSettings) : base(data, setsAPI, suggestionServiceSettings)
        {
        }

        protected override async UniTask<LEGOSetListResponseDTO> GetSetsInternalAsync(int page, int pageSize, LEGOSetQueryParameters param)
        {
            var partNotMissingRatio = param.CompleteFilter ? Settings.MinPartNotMissingRatio : 0f;
            try
            {
                var result = await SetsAPI.GetCollectionLEGOSetsAsync(page, pageSize, CategoryName, param.SortType, param.SortOrder, partNotMissingRatio, param.TextFilter);
                return result.Data;
            }
            catch (APIException e)
            {
                if (e.ErrorCode == 401) //Unauthorized
                {
                    // A 401 is turned into zero counts and an empty set list, so an unauthorized
                    // call maps to a result with no items instead of failing.
                    return new LEGOSetListResponseDTO(0,0, new List<LEGOSetInfoDTO>());
                }
                
                // Other error codes are rethrown unchanged, keeping their stack trace.
                throw;
            }
        }

        /// <summary>
        /// A separate factory lets Zenject bind this subclass to the same InitializationData input
        /// as the base factory.
        /// </summary>
        public class Factory : Zenject.PlaceholderFactory<InitializationData, MyCollectionLEGOSetCategory>
        {
        }
    }    
}
