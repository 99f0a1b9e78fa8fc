/*
 * Builds a short shuffled list of suggested sets from three categories of the set list service.
 * Once that service finishes initializing, the popular category is always queried, and when the
 * user is logged in the wanted list and collection are too. The queries run concurrently into
 * separate lists that each get shuffled. The merge takes collection items, then wanted items, then
 * fills up from popular sets, skipping repeated set numbers, and shuffles the result. Random seeds
 * come from the app launch ID, and the counts come from the settings asset defined alongside.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Cysharp.Threading.Tasks;
using Script.Services.Info;
using Script.Services.LEGOSetImport.Categories;
using Studio.Application.Services;
using UnityEngine;
using Zenject;

namespace Script.Services.LEGOSetImport
{
    public class LEGOSetSuggestionService : ILEGOSetSuggestionService
    {
        private readonly ILEGOSetSuggestionServiceSettings _settings;
        private readonly IAppLaunchIDService _appLaunchIDService;
        private readonly IBffAccessTokenService _tokenService;
        private readonly ILEGOSetListService _setListService;

        public LEGOSetSuggestionService(
            ILEGOSetSuggestionServiceSettings settings,
            IAppLaunchIDService appLaunchIDService,
            IBffAccessTokenService tokenService,
            ILEGOSetListService setListService)
        {
            _settings = settings;
            _appLaunchIDService = appLaunchIDService;
            _tokenService = tokenService;
            _setListService = setListService;
        }

        /// <summary>
        /// Reads the configured total, which the merge also uses as its fill target.
        /// </summary>
        public int TargetSuggestionCount => _settings.TotalItemsToShow;

        public async UniTask<IReadOnlyList<LEGOSetQueryResultItem>> GetSuggestedLEGOSetsAsync(
            CancellationToken cancellationToken)
        {
            // To get our targeted number of results, take up to the configured counts from the collection
            // and wanted list, then fill the rest from the popular sets. This way, if one category returns
            // nothing (e.g. when the user is logged out), the popular sets still fill in the void and give
            // us something of value.
            var varianceInt = _appLaunchIDService.CurrentAppLaunchID.GetHashCode();
            // Each list gets its own seed offset from the launch ID hash, so the four shuffles use
            // different sequences and repeat whenever that hash repeats.
            var wantedRandom = new System.Random(varianceInt);
            var collectionRandom = new System.Random(varianceInt + 1);
            var recommendationRandom = new System.Random(varianceInt + 2);
            var shuffleRandom = new System.Random(varianceInt + 3);

            List<LEGOSetQueryResultItem> wantedResult = null;
            List<LEGOSetQueryResultItem> collectionResult = null;

            // Queries start only after the list service has finished its initial load.
            await _setListService.WaitUntilInitializedAsync();

            var longRunningTasks = new List<UniTask>();
            // When logged out, the two personal lists stay null, and AddUniqueItems skips null
            // sources.
            if (_tokenService.IsLoggedIn)
            {
                wantedResult = new List<LEGOSetQueryResultItem>();
                longRunningTasks.Add(
                    AddSuggestedSetsFromCategory(
                        _setListService.WantedListCategory,
                        cancellationToken,
                        wantedRandom,
                        wantedResult));

                collectionResult = new List<LEGOSetQueryResultItem>();
                longRunningTasks.Add(
                    AddSuggestedSetsFromCategory(
                        _setListService.MyCollectionCategory,
                        cancellationToken,
                        collectionRandom,
                        collectionResult));
            }

            var recommendedResult = new List<LEGOSetQueryResultItem>();
            longRunningTasks.Add(
                AddSuggestedSetsFromCategory(
                    _setListService.PopularCategory,
                    cancellationToken,
                    recommendationRandom,
                    recommendedResult));

            // Each query writes only to its own list, so the concurrent tasks share no collection.
            await UniTask.WhenAll(longRunningTasks);

            var result = MergeSuggestionLists(wantedResult, collectionResult, recommendedResult, shuffleRandom);

            return result;
        }

        /// <summary>
        /// Duplicates are judged by SetNumber against everything already in the target, including
        /// items taken from earlier sources. The count check runs after each addition.
        /// </summary>
        private void AddUniqueItems(
            List<LEGOSetQueryResultItem> sourceList,
            List<LEGOSetQueryResultItem> targetList,
            int maxItems)
        {
            if (sourceList == null)
                return;

            var added = 0;
            foreach (var sourceItem in sourceList)
            {
                if (!targetList.Any(i => i.SetNumber == sourceItem.SetNumber))
                {
                    targetList.Add(sourceItem);
                    added++;

                    if (added >= maxItems)
                        return;
                }
            }
        }

        private List<LEGOSetQueryResultItem> MergeSuggestionLists(
            List<LEGOSetQueryResultItem> wantedResult,
            List<LEGOSetQueryResultItem> collectionResult,
            List<LEGOSetQueryResultItem> recommendedResult,
            System.Random random)
        {
            // With the default settings of 2, 2 and 6, this takes up to 2 collection sets, then up
            // to 2 wanted sets not already present, then 6 minus the current count from popular
            // sets. When logged out, popular sets supply up to all 6.
            var finalList = new List<LEGOSetQueryResultItem>(_settings.TotalItemsToShow);
            AddUniqueItems(collectionResult, finalList, _settings.CollectionItemsToShow);
            AddUniqueItems(wantedResult, finalList, _settings.WantedItemsToShow);
            var desiredStockAmount = _settings.TotalItemsToShow - finalList.Count;
            AddUniqueItems(recommendedResult, finalList, desiredStockAmount);

            // Fisher–Yates shuffle: position i swaps with a random index from i to the end, which
            // mixes the three sources together.
            for (var i = 0; i < finalList.Count; i++)
            {
                var swapIndex = random.Next(i, finalList.Count);
                (finalList[swapIndex], finalList[i]) = (finalList[i], finalList[swapIndex]);
            }

            return finalList;
        }

        private async UniTask AddSuggestedSetsFromCategory(
            ILEGOSetCategory category,
            CancellationToken cancellationToken,
            System.Random random,
            List<LEGOSetQueryResultItem> outList)
        {
            // The token is not passed to the query; cancellation is checked once it returns.
            var queryResult = await category.GetSetsAsync(
                1,
                100,
                new LEGOSetQueryParameters { CompleteFilter = true });

            cancellationToken.ThrowIfCancellationRequested();

            if (queryResult.Results is { Count: > 0 })
            {
                // Set numbers starting with "col" are left out.
                outList.AddRange(queryResult.Results.Where(i => !i.SetNumber.StartsWith("col")));

                // Shuffling the whole list here makes the merge take a random subset rather than
                // the category's first entries.
                for (var i = 0; i < outList.Count; i++)
                {
                    var swapIndex = random.Next(i, outList.Count);
                    (outList[swapIndex], outList[i]) = (outList[i], outList[swapIndex]);
                }
            }
        }
    }

    /// <summary>
    /// Inspector-editable asset supplying the counts; the Range attribute limits the ratio to 0–1
    /// in the inspector.
    /// </summary>
    public class LEGOSetSuggestionServiceSettings : ScriptableObject, ILEGOSetSuggestionServiceSettings
    {
        [SerializeField]
        private int _chunkSize = 20;
        [SerializeField]
        private int _wantedItemsToShow = 2;
        [SerializeField]
        private int _collectionItemsToShow = 2;
        [SerializeField]
        private int _totalItemsToShow = 6;
        [SerializeField]
        [UnityEngine.Range(0f, 1f)]
        private float _minPartNotMissingRatio = 0.95f;

        public int ChunkSize => _chunkSize;
        public int WantedItemsToShow => _wantedItemsToShow;
        public int CollectionItemsToShow => _collectionItemsToShow;
        public int TotalItemsToShow => _totalItemsToShow;
        public float MinPartNotMissingRatio => _minPartNotMissingRatio;
    }
}
