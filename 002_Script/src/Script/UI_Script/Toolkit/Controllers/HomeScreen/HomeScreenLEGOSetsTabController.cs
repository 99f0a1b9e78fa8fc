/*
 * Runs the sets tab on the home screen as a paged list, with the search preferences as the single
 * source of the current query. View selectors write into the preferences, and a preference change
 * triggers Refresh. Refresh cancels the previous request token, clears the paged handler, resolves
 * the category by name and asks the handler to reload. The handler then calls RequestModels for
 * the pages it needs and CreateItemController for each result. Categories are built once,
 * asynchronously, on the first Activate, and that build ends in a Refresh. Later activations
 * refresh directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Cysharp.Threading.Tasks;
using Script.Preference;
using Script.Services;
using Script.Services.LEGOSetImport;
using Script.Services.LEGOSetImport.Categories;
using Script.UI_Script.Toolkit.Views;
using Script.UI_Script.Toolkit.Views.HomeScreen;
using Studio.Application.Services;
using Studio.Application.Signals;
using Studio.BFF.Model;
using Studio.Common.Observables;
using Studio.UI.Components;
using UnityEngine;
using Zenject;

namespace Script.UI_Script.Toolkit.Controllers.HomeScreen
{
    public class HomeScreenLEGOSetsTabController : IHomeScreenLEGOSetsTabController, ITabListener
    {
        /// <summary>
        /// Passed to the paged handler as its page size, and so arrives as pageSize in
        /// RequestModels.
        /// </summary>
        public const int PageSize = 100;

        /// <summary>
        /// Stays null until LoadCategoriesAsync finishes, and Activate uses that null to decide
        /// whether to build it. Keys are category names, so two categories with the same name make
        /// AddCategory's Dictionary.Add throw.
        /// </summary>
        private Dictionary<string, ILEGOSetCategory> _categoriesByName;

        private readonly IHomeScreenController _homeScreenController;
        private readonly IHomeScreenLEGOSetsTabViewComponent _viewComponent;
        private readonly IWebCache<Texture2D> _textureCache;
        private readonly ILEGOSetListService _setListService;
        private readonly ILEGOSetInfoService _setInfoService;
        private readonly ILEGOSetSearchPreferences _searchPreferences;
        private readonly IPriviNexLoginDialogService _loginDialogService;
        private readonly IBffAccessTokenService _tokenService;
        private readonly SignalBus _signalBus;
        private readonly ILEGOSetItemController.Factory _itemControllerFactory;

        /// <summary>
        /// Replaced on every Refresh. Item controllers created after a refresh use its token, so
        /// starting a new search cancels their pending info updates.
        /// </summary>
        private CancellationTokenSource _currentRequestCancellationTokenSource;

        private readonly PagedModelHandler<LEGOSetQueryResultItem, ILEGOSetItemViewComponent, ILEGOSetItemController>
            _modelHandler;

        /// <summary>
        /// Combined hash of the five search preference values at the last Refresh that completed.
        /// It starts at 0, and a differing hash stops the saved scroll position from being
        /// restored.
        /// </summary>
        private int _savedSearchParamHash;
        /// <summary>
        /// Set by the first Refresh. Until then, filter and login events are ignored, because
        /// _categoriesByName may still be null.
        /// </summary>
        private bool _hasLoaded;

        private ILEGOSetCategory _currentCategory;

        /// <summary>
        /// The setter shows the refresh button only for categories that require login; a null
        /// category hides it.
        /// </summary>
        private ILEGOSetCategory CurrentCategory
        {
            get => _currentCategory;
            set
            {
                if (_currentCategory == value) return;
                _currentCategory = value;
                _viewComponent.ShowRefreshButton = _currentCategory is { RequiresLogin: true };
            }
        }

        public HomeScreenLEGOSetsTabController(IHomeScreenController homeScreenController,
            IHomeScreenLEGOSetsTabViewComponent viewComponent, IWebCache<Texture2D> textureCache,
            ILEGOSetListService setListService, ILEGOSetInfoService setInfoService,
            ILEGOSetSearchPreferences searchPreferences, IPriviNexLoginDialogService loginDialogService,
            IBffAccessTokenService tokenService, ILEGOSetItemController.Factory itemControllerFactory,
            SignalBus signalBus)
        {
            _homeScreenController = homeScreenController;
            _viewComponent = viewComponent;
            _textureCache = textureCache;
            _setListService = setListService;
            _setInfoService = setInfoService;
            _searchPreferences = searchPreferences;
            _loginDialogService = loginDialogService;
            _tokenService = tokenService;
            _itemControllerFactory = itemControllerFactory;
            _signalBus = signalBus;
            // The handler receives callbacks for item creation, the loading flag, navigation on
            // click, the total count and page fetching, plus SetNumber as each item's key.
            _modelHandler =
                new PagedModelHandler<LEGOSetQueryResultItem, ILEGOSetItemViewComponent, ILEGOSetItemController>(
                    CreateItemController,
                    viewComponent.LEGOSetItems,
                    val => { _viewComponent.IsLoadingResults = val; },
                    model =>
                    {
                        homeScreenController.GoToLEGOSetDetails(model);
                    },
                    val => { _viewComponent.TotalResultCount = val; },
                    RequestModels,
                    model => model.SetNumber,
                    PageSize,
                    1,
                    1);

            // These view subscriptions last for the controller's lifetime; Deactivate does not
            // remove them.
            viewComponent.SelectedCategoryFilter.ValueChanged += HandleSelectedCategoryFilterOnValueChanged;
            viewComponent.SelectedSortType.ValueChanged += HandleSelectedSortTypeOnValueChanged;
            viewComponent.SelectedSortOrder.ValueChanged += HandleSelectedSortOrderOnValueChanged;
            viewComponent.SelectedCompleteFilter.ValueChanged += HandleSelectedCompleteFilterOnValueChanged;
            viewComponent.SearchText.ValueChanged += HandleSelectedSearchTextChanged;
            viewComponent.LoadMoreResultsRequested += HandleViewComponentLoadMoreModelsRequested;
            viewComponent.ResetFiltersRequested += HandleViewComponentResetFiltersRequested;
            viewComponent.SignInRequested += HandleViewComponentSignInRequested;
            viewComponent.RefreshRequested += HandleViewComponentRefreshRequested;
        }

        public void Activate()
        {
            // The view is filled from preferences before FiltersChanged is subscribed, so any
            // write-back from the view handlers does not cause a Refresh through this controller.
            _viewComponent.SelectedCategoryFilter.Value = _searchPreferences.CategoryFilter.Value;
            _viewComponent.SelectedSortType.Value = _searchPreferences.SortType.Value;
            _viewComponent.SelectedSortOrder.Value = _searchPreferences.SortOrder.Value;
            _viewComponent.SelectedCompleteFilter.Value = _searchPreferences.CompleteSetFilter.Value;
            _viewComponent.SearchText.Value = _searchPreferences.SearchText.Value;

            _searchPreferences.FiltersChanged += HandleGalleryPreferencesFiltersChanged;
            _signalBus.Subscribe<LoginStateChangedSignal>(HandleLoginStateChangedSignal);

            // The first activation builds the categories, which ends in Refresh(true). Later
            // activations refresh straight away and keep the scroll position if the filters are
            // unchanged.
            if (_categoriesByName == null)
            {
                LoadCategoriesAsync().Forget();
            }
            else
            {
                Refresh(true);
            }
        }

        public void Deactivate()
        {
            _searchPreferences.FiltersChanged -= HandleGalleryPreferencesFiltersChanged;
            _signalBus.Unsubscribe<LoginStateChangedSignal>(HandleLoginStateChangedSignal);
            _modelHandler.Deactivate();
            // Only cancels pending work; the source is disposed and replaced by the next Refresh.
            _currentRequestCancellationTokenSource?.Cancel();
        }

        private ILEGOSetItemController CreateItemController(LEGOSetQueryResultItem setInfo)
        {
            var controller = _itemControllerFactory.Create(setInfo, _textureCache);

            // Reads the token of the current request, so Refresh must have run at least once
            // before the handler creates any items.
            controller.UpdateInfo(_currentRequestCancellationTokenSource.Token).Forget();

            return controller;
        }

        private void Refresh(bool loadSavedPosition)
        {
            _currentRequestCancellationTokenSource?.Cancel();
            _currentRequestCancellationTokenSource?.Dispose();
            _currentRequestCancellationTokenSource = new CancellationTokenSource();
            _hasLoaded = true;

            _modelHandler.Clear();

            // Worked example: if the sort order has changed since the last refresh, the hash
            // differs, loadSavedPosition becomes false and the list starts from the top.
            var searchParamHash = HashCode.Combine(_searchPreferences.SortType.Value, _searchPreferences.SortOrder.Value,
                _searchPreferences.CompleteSetFilter.Value, _searchPreferences.CategoryFilter.Value,
                _searchPreferences.SearchText.Value);
            if (searchParamHash != _savedSearchParamHash)
            {
                loadSavedPosition = false;
            }

            // For an unknown name, the method logs, clears CurrentCategory and returns. The list
            // stays cleared and the saved hash is not updated.
            if (_categoriesByName.TryGetValue(_searchPreferences.CategoryFilter.Value, out var category))
            {
                CurrentCategory = category;
            }
            else
            {
                Debug.LogError("Category not found: " + _searchPreferences.CategoryFilter.Value);
                CurrentCategory = null;
                return;
            }

            var requiresLogin = CurrentCategory.RequiresLogin;
            // Shows the missing-login state when the category needs login and nobody is logged in;
            // the handler is still asked to refresh.
            _viewComponent.IsMissingLogin = requiresLogin && !_tokenService.IsLoggedIn;
            _modelHandler.Refresh(loadSavedPosition);
            // Stored only after a refresh that resolved its category, so it always describes the
            // last query actually issued.
            _savedSearchParamHash = searchParamHash;
        }

        /// <summary>
        /// Fetches each requested page in turn, one await per page, with the same query parameters.
        /// The category is not part of the parameters because the category object itself runs the
        /// query. With no category, the method returns the type's default value.
        /// </summary>
        private async UniTask<ModelResult<LEGOSetQueryResultItem>> RequestModels(List<int> pages, int pageSize)
        {
            if (CurrentCategory == null)
                return default;

            var result = new ModelResult<LEGOSetQueryResultItem>()
            {
                ModelPages = new Dictionary<int, LEGOSetQueryResultItem[]>()
            };
            var param = new LEGOSetQueryParameters
            {
                SortType = _searchPreferences.SortType.Value,
                SortOrder = _searchPreferences.SortOrder.Value,
                CompleteFilter = _searchPreferences.CompleteSetFilter.Value,
                TextFilter = _searchPreferences.SearchText.Value
            };

            // For pages [2, 3], TotalCount comes from page 2's reply only. A repeated page number
            // would make ModelPages.Add throw.
            var setTotalCount = false;
            foreach (var page in pages)
            {
                var queryResult = await CurrentCategory.GetSetsAsync(page, pageSize, param);

                if (!setTotalCount)
                {
                    result.TotalCount = queryResult.TotalResults;
                    setTotalCount = true;
                }

                // A null result list is stored as an empty array, so every requested page gets an
                // entry.
                result.ModelPages.Add(page, queryResult.Results?.ToArray() ?? Array.Empty<LEGOSetQueryResultItem>());
            }

            return result;
        }

        /// <summary>
        /// Waits for the set list service, then registers the four fixed categories as main and
        /// every theme as extra. It then fixes an empty or unknown saved filter before the first
        /// Refresh.
        /// </summary>
        private async UniTaskVoid LoadCategoriesAsync()
        {
            _viewComponent.IsLoadingResults = true;

            await _setListService.WaitUntilInitializedAsync();

            _categoriesByName = new Dictionary<string, ILEGOSetCategory>();
            List<string> mainCategories = new List<string>();
            List<string> extraCategories = new List<string>();
            AddCategory(_setListService.AllSetsCategory, mainCategories);
            AddCategory(_setListService.PopularCategory, mainCategories);
            AddCategory(_setListService.WantedListCategory, mainCategories);
            AddCategory(_setListService.MyCollectionCategory, mainCategories);

            foreach (var themeCategory in _setListService.ThemeCategories)
            {
                AddCategory(themeCategory, extraCategories);
            }

            _viewComponent.MainCategories = mainCategories.ToArray();
            _viewComponent.ExtraCategories = extraCategories.ToArray();

            var categoryFilter = _searchPreferences.CategoryFilter.Value;
            if (string.IsNullOrEmpty(categoryFilter) || !_categoriesByName.ContainsKey(categoryFilter))
            {
                // Written without notification so this correction does not raise FiltersChanged;
                // the view is updated separately so it shows the same category.
                _searchPreferences.CategoryFilter.SetValueWithoutNotify(_setListService.AllSetsCategory.Name);
                _viewComponent.SelectedCategoryFilter.Value = _setListService.AllSetsCategory.Name;
            }

            Refresh(true);
        }

        private void AddCategory(ILEGOSetCategory category, List<string> nameList)
        {
            var name = category.Name;
            _categoriesByName.Add(name, category);
            nameList.Add(name);
        }

        private void HandleViewComponentLoadMoreModelsRequested()
        {
            _modelHandler.FetchMoreModels();
        }

        private void HandleViewComponentResetFiltersRequested()
        {
            // Deactivating first means the preference writes below do not each trigger a Refresh.
            // Activate then copies them to the view and refreshes once. Sort settings and search
            // text are kept.
            Deactivate();

            _searchPreferences.CompleteSetFilter.Value = _searchPreferences.CompleteSetFilter.DefaultValue;
            _searchPreferences.CategoryFilter.Value = _setListService.AllSetsCategory.Name;

            Activate();
        }

        private void HandleViewComponentSignInRequested()
        {
            _loginDialogService.ShowLogin(null, null, true);
        }

        private void HandleViewComponentRefreshRequested()
        {
            // Matches the visibility of the refresh button: only categories that need login can be
            // refreshed by hand.
            if (_currentCategory is not { RequiresLogin: true })
                return;

            Refresh(false);
        }

        /// <summary>
        /// These handlers only copy view selections into preferences; reloading is left to
        /// HandleGalleryPreferencesFiltersChanged.
        /// </summary>
        private void HandleSelectedSortOrderOnValueChanged(SortOrderDTO _, SortOrderDTO newValue)
        {
            _searchPreferences.SortOrder.Value = newValue;
        }

        private void HandleSelectedSortTypeOnValueChanged(LEGOSetSortTypeDTO _, LEGOSetSortTypeDTO newValue)
        {
            _searchPreferences.SortType.Value = newValue;
        }

        private void HandleSelectedCompleteFilterOnValueChanged(bool _, bool newValue)
        {
            _searchPreferences.CompleteSetFilter.Value = newValue;
        }

        private void HandleSelectedCategoryFilterOnValueChanged(string _, string newValue)
        {
            _searchPreferences.CategoryFilter.Value = newValue;
        }

        private void HandleSelectedSearchTextChanged(string oldValue, string newValue)
        {
            _searchPreferences.SearchText.Value = newValue;
        }

        private void HandleGalleryPreferencesFiltersChanged()
        {
            if (!_hasLoaded)
                return;

            Refresh(false);
        }

        /// <summary>
        /// Login-required categories depend on the logged-in user, so any login change reloads the
        /// list from the top.
        /// </summary>
        private void HandleLoginStateChangedSignal(LoginStateChangedSignal signal)
        {
            if (!_hasLoaded)
                return;

            Refresh(false);
        }
    }
}
