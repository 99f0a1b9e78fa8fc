/*
 * Queries the sets API for one category and turns each page of set DTOs into query result items.
 * GetSetsAsync calls the virtual GetSetsInternalAsync, which a subclass can override to query a
 * different endpoint, and then maps every returned set, splitting its category into a main name
 * and a full name. Instances are built through the nested Zenject factory from an
 * InitializationData value plus the injected API and settings.
 */
using System;
using Cysharp.Threading.Tasks;
using Studio.BFF.API;
using Studio.BFF.Model;
using Studio.Common.Client;
using Zenject;

namespace Script.Services.LEGOSetImport.Categories
{
    public class DefaultLEGOSetCategory : ILEGOSetCategory
    {
        /// <summary>
        /// Value-equal bundle of the per-category settings passed to the factory. Two instances are
        /// equal only when name, category name and login flag all match, and the hash combines the
        /// same three fields.
        /// </summary>
        public struct InitializationData : IEquatable<InitializationData>
        {
            public string Name { get; set; }
            public string CategoryName { get; set; }
            public bool RequiresLogin { get; set; }

            public InitializationData(string name, string categoryName, bool requiresLogin)
            {
                Name = name;
                CategoryName = categoryName;
                RequiresLogin = requiresLogin;
            }

            public bool Equals(InitializationData other)
            {
                return Name == other.Name && CategoryName == other.CategoryName && RequiresLogin == other.RequiresLogin;
            }

            public override bool Equals(object obj)
            {
                return obj is InitializationData other && Equals(other);
            }

            public override int GetHashCode()
            {
                return HashCode.Combine(Name, CategoryName, RequiresLogin);
            }
        }

        public string Name { get; }
        public bool RequiresLogin { get; }

        protected readonly ILEGOSetsAPI SetsAPI;
        protected readonly ILEGOSetSuggestionServiceSettings Settings;

        protected readonly string CategoryName;

        public DefaultLEGOSetCategory(InitializationData data, ILEGOSetsAPI setsAPI, ILEGOSetSuggestionServiceSettings suggestionServiceSettings)
        {
            Name = data.Name;
            RequiresLogin = data.RequiresLogin;
            CategoryName = data.CategoryName;
            SetsAPI = setsAPI;
            Settings = suggestionServiceSettings;
        }

        protected virtual async UniTask<LEGOSetListResponseDTO> GetSetsInternalAsync(int page, int pageSize, LEGOSetQueryParameters param)
        {
            // The complete filter is sent as a minimum ratio of parts present. With the filter
            // off, 0 is passed, so no set is excluded on that ground.
            var partNotMissingRatio = param.CompleteFilter ? Settings.MinPartNotMissingRatio : 0f;
            var result = await SetsAPI.GetLEGOSetsAsync(page, pageSize, CategoryName, param.SortType, param.SortOrder, partNotMissingRatio, param.TextFilter);
            result.EnsureSuccessStatusCode();
            return result.Data;
        }

        public async UniTask<LEGOSetQueryResult> GetSetsAsync(int page, int pageSize, LEGOSetQueryParameters param)
        {
            var apiResult = await GetSetsInternalAsync(page, pageSize, param);

            var adaptedResult = new LEGOSetQueryResult
            {
                TotalResults = apiResult.TotalCount,
                Results = new()
            };

            foreach (var set in apiResult.Sets)
            {
                // CategoryName keeps only the trimmed text before the first '/', so 'Town /
                // Police' becomes 'Town', while FullCategoryName keeps the API value unchanged.
                adaptedResult.Results.Add(new LEGOSetQueryResultItem()
                {
                    SetNumber = set.SetNumber,
                    SetName = set.SetName,
                    CategoryName = LEGOSetUtility.ToMainCategory(set.CategoryName),
                    FullCategoryName = set.CategoryName,
                    ReleaseYear = set.ReleaseYear,
                    PartCount = set.PartCount,
                    LotCount = set.LotCount,
                });
            }

            return adaptedResult;
        }

        /// <summary>
        /// Zenject placeholder factory. Create takes the InitializationData, and the container
        /// supplies the API and settings constructor arguments.
        /// </summary>
        public class Factory : PlaceholderFactory<InitializationData, DefaultLEGOSetCategory>
        {
        }
    }
}
