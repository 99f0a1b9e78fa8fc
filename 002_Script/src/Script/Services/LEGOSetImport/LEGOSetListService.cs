/*
 * Holds the set browser's category objects: four fixed categories built in the constructor and a
 * theme list filled from the sets API. Zenject's Initialize starts the theme load in the
 * background and stores its task. WaitUntilInitializedAsync returns at once after a successful
 * load; otherwise it hands callers that same task, starting one if none exists. A lock on the
 * instance guards the stored task and the initialized flag, and Dispose cancels the shutdown token
 * that was passed into the load.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using JetBrains.Annotations;
using Script.Services.LEGOSetImport.Categories;
using Studio.BFF.API;
using Zenject;

namespace Script.Services.LEGOSetImport
{
    [UsedImplicitly]
    public class LEGOSetListService : ILEGOSetListService, IInitializable, IDisposable
    {
        /// <summary>
        /// Its token is handed to the theme load, so Dispose cancels the token the category request
        /// was given.
        /// </summary>
        private readonly CancellationTokenSource _shutdownCancellationTokenSource = new();

        private readonly List<DefaultLEGOSetCategory> _themeCategories = new();
        public IReadOnlyList<ILEGOSetCategory> ThemeCategories => _themeCategories;

        private Task _initializationTask;
        private bool _isInitialized;
        private bool _isFirstTimeLoaded;

        private readonly ILEGOSetsAPI _setsAPI;

        private readonly DefaultLEGOSetCategory.Factory _categoryFactory;
        private readonly DefaultLEGOSetCategory _allSetsCategory;
        public ILEGOSetCategory AllSetsCategory => _allSetsCategory;

        private readonly DefaultLEGOSetCategory _popularCategory;
        public ILEGOSetCategory PopularCategory => _popularCategory;

        private readonly DefaultLEGOSetCategory _wantedListCategory;
        public ILEGOSetCategory WantedListCategory => _wantedListCategory;

        private readonly DefaultLEGOSetCategory _myCollectionCategory;
        public ILEGOSetCategory MyCollectionCategory => _myCollectionCategory;

        /// <summary>
        /// The fixed categories exist from construction; ThemeCategories stays empty until
        /// LoadThemesAsync finishes.
        /// </summary>
        public LEGOSetListService(
            ILEGOSetsAPI setsAPI,
            DefaultLEGOSetCategory.Factory categoryFactory,
            MyCollectionLEGOSetCategory.Factory myCollectionCategoryFactory,
            WantedListLEGOSetCategory.Factory wantedListCategoryFactory,
            PopularLEGOSetCategory.Factory popularCategoryFactory)
        {
            _setsAPI = setsAPI;

            _categoryFactory = categoryFactory;
            _allSetsCategory = _categoryFactory.Create(new DefaultLEGOSetCategory.InitializationData("All sets", null, false));
            _popularCategory = popularCategoryFactory.Create(new DefaultLEGOSetCategory.InitializationData("Popular sets", null, false));
            _wantedListCategory = wantedListCategoryFactory.Create(new DefaultLEGOSetCategory.InitializationData("Wanted List", null, true));
            _myCollectionCategory = myCollectionCategoryFactory.Create(new DefaultLEGOSetCategory.InitializationData("My Collection", null, true));
        }

        /// <summary>
        /// A load that failed stays stored as a faulted task, so every later caller receives the
        /// same exception and no new load is started.
        /// </summary>
        public UniTask WaitUntilInitializedAsync()
        {
            lock (this)
            {
                if (_isInitialized)
                {
                    return UniTask.CompletedTask;
                }

                _initializationTask ??= InitializeInternalAsync(_shutdownCancellationTokenSource.Token);
                return _initializationTask.AsUniTask(true);
            }
        }

        public void Initialize()
        {
            // Forget runs the load without awaiting it here; waiting callers await this same
            // stored task.
            _initializationTask = InitializeInternalAsync(_shutdownCancellationTokenSource.Token);
            _initializationTask.AsUniTask(true).Forget();
        }

        public void Dispose()
        {
            _shutdownCancellationTokenSource.Cancel();
        }

        private async Task InitializeInternalAsync(CancellationToken cancellationToken)
        {
            await LoadThemesAsync(cancellationToken);

            lock (this)
            {
                _isInitialized = true;
                _isFirstTimeLoaded = true;
            }
        }

        private async UniTask LoadThemesAsync(CancellationToken cancellationToken)
        {
            var response = await _setsAPI.GetLEGOSetCategoriesAsync(cancellationToken);
            if (response.StatusCode != 200)
            {
                throw new StudioWebServiceException(
                    "Failed to get LEGO set categories.",
                    response.StatusCode,
                    response.ErrorText);
            }

            // Several raw category names can map to the same main category; the set keeps only the
            // first, so each theme appears once.
            var addedCategories = new HashSet<string>();
            // Clearing first makes the list reflect only this response.
            _themeCategories.Clear();

            foreach (var categoryName in response.Data.Categories)
            {
                var mainCategory = LEGOSetUtility.ToMainCategory(categoryName);
                if (addedCategories.Add(mainCategory))
                {
                    // Theme categories pass the main category as both values, where the fixed
                    // categories pass null as the second.
                    var newCategory = _categoryFactory.Create(
                        new DefaultLEGOSetCategory.InitializationData(mainCategory, mainCategory, false));
                    _themeCategories.Add(newCategory);
                }
            }

            // Ordinal comparison is case-sensitive and culture-independent, so for example "Z"
            // sorts before "a".
            _themeCategories.Sort(
                (a, b) => string.CompareOrdinal(a.Name, b.Name));

            UnityEngine.Debug.Log($"Created {_themeCategories.Count} theme categories.");
        }
    }
}
