/*
 * Keeps four fixed set categories created in the constructor, plus a theme category list built
 * from the remote category list. Loading starts in Initialize when the dependency container starts
 * up, and WaitUntilInitializedAsync returns that running task or starts one if none exists. Both
 * paths use the token that Dispose cancels. Each remote category is reduced to a main category,
 * one theme is created per distinct main name, and the themes are sorted ordinally.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Studio.Application.Configuration.ExternalLinks;
using Studio.Application.Exceptions;
using Studio.Application.Services.LEGOSetImport.Categories;
using Studio.BFF.API;
using UnityEngine;
using Zenject;

namespace Studio.Application.Services.LEGOSetImport
{
    public class LEGOSetListService : ILEGOSetListService, IInitializable, IDisposable
    {
        /// <summary>
        /// Shared so that callers await one load rather than starting several;
        /// WaitUntilInitializedAsync reads and sets it under lock(this).
        /// </summary>
        private Task _initializationTask;
        private bool _isInitialized;
        private bool _isFirstTimeLoaded;
        private CancellationTokenSource _loggedInCancellationTokenSource;
        /// <summary>
        /// Cancelled by Dispose; its token is passed to every initialization run.
        /// </summary>
        private readonly CancellationTokenSource _shutdownCancellationTokenSource = new();

        private readonly ILEGOSetsAPI _setsAPI;

        private readonly DefaultLEGOSetCategory.Factory _categoryFactory;
        private readonly DefaultLEGOSetCategory _allSetsCategory;
        private readonly DefaultLEGOSetCategory _popularCategory;
        private readonly DefaultLEGOSetCategory _wantedListCategory;
        private readonly DefaultLEGOSetCategory _myCollectionCategory;

        private readonly List<DefaultLEGOSetCategory> _themeCategories = new();

        public IReadOnlyList<ILEGOSetCategory> ThemeCategories => _themeCategories;

        public ILEGOSetCategory AllSetsCategory => _allSetsCategory;
        public ILEGOSetCategory PopularCategory => _popularCategory;
        public ILEGOSetCategory WantedListCategory => _wantedListCategory;
        public ILEGOSetCategory MyCollectionCategory => _myCollectionCategory;

        public LEGOSetListService(ILEGOSetsAPI setsAPI, DefaultLEGOSetCategory.Factory categoryFactory, 
            MyCollectionLEGOSetCategory.Factory myCollectionCategoryFactory, WantedListLEGOSetCategory.Factory wantedListCategoryFactory,
            PopularLEGOSetCategory.Factory popularCategoryFactory)
        {
            _setsAPI = setsAPI;
            _categoryFactory = categoryFactory;
            _allSetsCategory = _categoryFactory.Create(new DefaultLEGOSetCategory.InitializationData("All sets", null));
            _popularCategory = popularCategoryFactory.Create(new DefaultLEGOSetCategory.InitializationData("Popular sets", null));
            // Only the wanted-list and my-collection categories pass the third InitializationData
            // argument.
            _wantedListCategory = wantedListCategoryFactory.Create(new DefaultLEGOSetCategory.InitializationData("Wanted List", null, true));
            _myCollectionCategory = myCollectionCategoryFactory.Create(new DefaultLEGOSetCategory.InitializationData("My Collection", null, true));
        }

        /// <summary>
        /// Once loading has finished, this returns a completed task. Otherwise it reuses
        /// _initializationTask and starts a load only when none exists. A failed load stays stored
        /// there, so later callers receive the same failure instead of a retry.
        /// </summary>
        public UniTask WaitUntilInitializedAsync()
        {
            lock (this)
            {
                if (_isInitialized)
                {
                    return UniTask.CompletedTask;
                }

                if (_initializationTask == null)
                {
                    _initializationTask = InitializeInternalAsync(_shutdownCancellationTokenSource.Token);
                }

                return _initializationTask.AsUniTask();
            }
        }

        public void Initialize()
        {
            _initializationTask = InitializeInternalAsync(_shutdownCancellationTokenSource.Token);
            _initializationTask.AsUniTask().Forget();
        }

        public void Dispose()
        {
            _shutdownCancellationTokenSource.Cancel();
        }

        private async Task InitializeInternalAsync(CancellationToken cancellationToken)
        {
            await LoadThemesAsync(cancellationToken);
            // The flags are set only after the themes load; an exception from LoadThemesAsync
            // leaves _isInitialized false.
            lock (this)
            {
                _isInitialized = true;
                _isFirstTimeLoaded = true;
            }
        }

        private async UniTask LoadThemesAsync(CancellationToken cancellationToken)
        {
            var categoriesResult = await _setsAPI.GetLEGOSetCategoriesAsync(cancellationToken);
            // Any status other than 200 aborts the load, including other 2xx codes.
            if ((int)categoriesResult.StatusCode != 200)
            {
                throw new StudioWebServiceException("Failed to get LEGO set categories.", categoriesResult.StatusCode, categoriesResult.ErrorText);
            }
            
            HashSet<string> mainCategories = new();
            // Cleared before refilling so that a repeated load does not duplicate themes.
            _themeCategories.Clear();

            foreach (string category in categoriesResult.Data.Categories)
            {
                string mainCategory = LEGOSetUtility.ToMainCategory(category);
                // HashSet.Add returns false for a main name already seen. If categories "A" and
                // "B" both reduce to "M", only "A" creates theme "M".
                if (mainCategories.Add(mainCategory))
                {
                    // The main name is passed both as the display name and as the second
                    // InitializationData argument.
                    var themeCategory = _categoryFactory.Create(new DefaultLEGOSetCategory.InitializationData(mainCategory, mainCategory));
                    _themeCategories.Add(themeCategory);
                }
            }

            // The ordinal comparison orders by character code, so the result does not depend on
            // culture and uppercase names come before lowercase ones.
            _themeCategories.Sort((a, b) => String.CompareOrdinal(a.Name, b.Name));

            Debug.Log($"Created {_themeCategories.Count} theme categories.");
        }
    }
}
