/*
 * Runs the home screen gallery tab. Filter, sort and category choices in the view are copied into
 * stored preferences, and the model list is reloaded through a paged handler when the preferences
 * or the search text change. Activate first copies the preferences into the view. It then
 * subscribes to preference and login changes, and on first use builds the category table, or
 * otherwise refreshes. Refresh looks up the category object for the chosen name and shows or hides
 * the visibility filter depending on whether that category is an activity. It then asks the
 * handler to reload, keeping the scroll position only if a hash of the search parameters is
 * unchanged. The handler gets its pages through RequestModels, which queries the current category
 * using the current preferences and search text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Studio.Application.Services;
using Studio.Application.Signals;
using Studio.Common.Observables;
using Studio.DataModel.BackendData;
using Studio.UI.Components;
using Script.Preference;
using Script.Services;
using Script.Services.GalleryCategoryService;
using Script.UI_Script.Toolkit.Views.HomeScreen;
using UnityEngine;
using Zenject;

namespace Script.UI_Script.Toolkit.Controllers.HomeScreen
{
    public class HomeScreenGalleryTabController : IHomeScreenGalleryTabController, ITabListener
    {
        /// <summary>
        /// Null until LoadCategoriesAsync has finished, and used as the sign that categories are
        /// ready. Keys are category names, and adding a duplicate name throws.
        /// </summary>
        private Dictionary<string, IGalleryCategory> _categoriesByName;
        private readonly IGalleryCategoryService _galleryCategoryService;
        private readonly SignalBus _signalBus;
        private readonly IHomeScreenGalleryTabViewComponent _viewComponent;
        private readonly IHomeScreenGalleryPreferences _galleryPreferences;
        private readonly PagedGalleryModelHandler _modelHandler;
        /// <summary>
        /// Hash of the parameters used by the last Refresh, used to decide whether a saved scroll
        /// position still applies. It is zero before the first refresh.
        /// </summary>
        private int _savedSearchParamHash;
        private IGalleryCategory _currentCategory;
        /// <summary>
        /// Set by the first Refresh. Preference changes before that point are ignored, because the
        /// first load reads the preferences itself.
        /// </summary>
        private bool _hasLoaded;
        /// <summary>
        /// Names of the activity categories. Refresh uses them to hide the visibility filter.
        /// </summary>
        private List<string> _activityNames;
        
        private IGalleryCategory CurrentCategory
        {
            get => _currentCategory;
            set
            {
                if (_currentCategory == value)
                    return;
                
                _currentCategory = value;
            }
        }

        public HomeScreenGalleryTabController(
            IBffAccessTokenService tokenService,
            IPriviNexLoginDialogService loginDialogService,
            IGalleryItemController.Factory galleryItemControllerFactory,
            IGalleryCategoryService galleryCategoryService,
            SignalBus signalBus,
            IGalleryModelService galleryModelService,
            IHomeScreenGalleryPreferences galleryPreferences,
            IHomeScreenController homeScreenController,
            IHomeScreenGalleryTabViewComponent viewComponent,
            IWebCache<Texture2D> textureCache)
        {
            _signalBus = signalBus;
            _galleryPreferences = galleryPreferences;
            _viewComponent = viewComponent;
            _galleryCategoryService = galleryCategoryService;
            // The handler receives callbacks for the loading indicator, opening model details, the
            // total model count, and RequestModels as its source of pages.
            _modelHandler = new PagedGalleryModelHandler(
                tokenService,
                loginDialogService,
                galleryItemControllerFactory,
                galleryModelService,
                viewComponent.GalleryItems,
                textureCache,
                val => _viewComponent.IsLoadingModels = val,
                homeScreenController.GoToModelDetails,
                val => viewComponent.TotalModelCount = val,
                RequestModels);

            // Changes to the view's selections are stored in preferences. The search text is not
            // stored and starts a refresh directly.
            viewComponent.SelectedCategoryNameFilter.ValueChanged += HandleSelectedCategoryNameFilterOnValueChanged;
            viewComponent.SelectedVisibilityFilter.ValueChanged += HandleSelectedVisibilityFilterOnValueChanged;
            viewComponent.SelectedSortType.ValueChanged += HandleSelectedSortTypeOnValueChanged;
            viewComponent.SelectedSortOrder.ValueChanged += HandleSelectedSortOrderOnValueChanged;
            viewComponent.SelectedPublishedFilter.ValueChanged += HandleSelectedPublishedFilterOnValueChanged;
            viewComponent.SearchText.ValueChanged += HandleSelectedSearchTextChanged;
            viewComponent.ResetFiltersRequested += HandleViewComponentResetFiltersRequested;
            viewComponent.LoadMoreModelsRequested += HandleViewComponentLoadMoreModelsRequested;
        }

        /// <summary>
        /// Returns default when no category has been resolved yet. Otherwise the pages are fetched
        /// one after another, and TotalCount comes from the first response. For example, pages [2,
        /// 3] with pageSize 20 make two GetModelsAsync calls, and ModelPages gets keys 2 and 3.
        /// </summary>
        private async UniTask<ModelResult<GalleryModel>> RequestModels(List<int> pages, int pageSize)
        {
            if (CurrentCategory == null)
                return default;

            var result = new ModelResult<GalleryModel>
            {
                ModelPages = new Dictionary<int, GalleryModel[]>(),
            };

            var queryParameters = new GalleryModelQueryParameters
            {
                PublishDateFilter = _galleryPreferences.PublishDateFilter.Value,
                VisibilityFilter = _galleryPreferences.VisibilityFilter.Value,
                SortType = _galleryPreferences.SortType.Value,
                SortOrder = _galleryPreferences.SortOrder.Value,
                TextFilter = _viewComponent.SearchText.Value,
            };

            var setTotalCount = false;
            foreach (var page in pages)
            {
                var query = await CurrentCategory.GetModelsAsync(page, pageSize, queryParameters);
                if (!setTotalCount)
                {
                    result.TotalCount = query.TotalResults;
                    setTotalCount = true;
                }

                // A response with null Results still adds its page, as an empty array.
                var results = query.Results?.ToArray() ?? Array.Empty<GalleryModel>();
                // Dictionary.Add throws if the same page number appears twice in pages.
                result.ModelPages.Add(page, results);
            }

            return result;
        }

        /// <summary>
        /// These handlers ignore the previous value and only store the new one. No reload starts
        /// here.
        /// </summary>
        private void HandleSelectedPublishedFilterOnValueChanged(
            GalleryPublishDateFilter arg1,
            GalleryPublishDateFilter newValue)
        {
            _galleryPreferences.PublishDateFilter.Value = newValue;
        }

        private void HandleSelectedSortOrderOnValueChanged(SortOrder a, SortOrder newValue)
        {
            _galleryPreferences.SortOrder.Value = newValue;
        }

        private void HandleSelectedSortTypeOnValueChanged(GalleryModelSortType a, GalleryModelSortType newValue)
        {
            _galleryPreferences.SortType.Value = newValue;
        }

        private void HandleSelectedVisibilityFilterOnValueChanged(
            GalleryVisibilityFilter a,
            GalleryVisibilityFilter newValue)
        {
            _galleryPreferences.VisibilityFilter.Value = newValue;
        }

        private void HandleSelectedCategoryNameFilterOnValueChanged(string a, string newValue)
        {
            _galleryPreferences.CategoryFilter.Value = newValue;
        }

        private void HandleSelectedSearchTextChanged(string _, string value)
        {
            // Before the category list is built, the pending first load picks up the text.
            if (_categoriesByName == null)
                return;

            // A new search always starts again from the top of the list.
            Refresh(loadSavedPosition: false);
        }

        private void HandleGalleryPreferencesFiltersChanged()
        {
            // Preference changes before the first load are ignored, because that load reads the
            // preferences itself.
            if (!_hasLoaded)
                return;
            
            Refresh(loadSavedPosition: false);
        }

        public void Activate()
        {
            // Stored preferences are copied into the view before FiltersChanged is subscribed, so
            // these assignments cannot start a refresh through that handler.
            _viewComponent.SelectedCategoryNameFilter.Value = _galleryPreferences.CategoryFilter.Value;
            _viewComponent.SelectedVisibilityFilter.Value = _galleryPreferences.VisibilityFilter.Value;
            _viewComponent.SelectedSortType.Value = _galleryPreferences.SortType.Value;
            _viewComponent.SelectedSortOrder.Value = _galleryPreferences.SortOrder.Value;
            _viewComponent.SelectedPublishedFilter.Value = _galleryPreferences.PublishDateFilter.Value;
            
            // Activate and Deactivate must be called in pairs, because each Activate adds these
            // subscriptions again.
            _galleryPreferences.FiltersChanged += HandleGalleryPreferencesFiltersChanged;
            
            _signalBus.Subscribe<LoginStateChangedSignal>(OnLoginStateChanged);
            
            // The first activation builds the categories, which ends in a refresh. Later
            // activations refresh and try to keep the scroll position.
            if (_categoriesByName == null)
                LoadCategoriesAsync().Forget();
            else
                Refresh(true);
        }

        public void Deactivate()
        {
            _signalBus.Unsubscribe<LoginStateChangedSignal>(OnLoginStateChanged);
            _galleryPreferences.FiltersChanged -= HandleGalleryPreferencesFiltersChanged;
            _modelHandler.Deactivate();
        }

        private void Refresh(bool loadSavedPosition)
        {
            _hasLoaded = true;
            // The handler is cleared before any category lookup, so the old models are gone even
            // if the lookup falls back.
            _modelHandler.Clear();
            
            // We keep track of the state of the search parameters; if the search parameters have changed since we last
            // made the query, then assume that it makes the most sense to scroll up to the start of the page.

            var paramHash = HashCode.Combine(
                _galleryPreferences.SortType.Value,
                _galleryPreferences.SortOrder.Value,
                _galleryPreferences.PublishDateFilter.Value,
                _galleryPreferences.VisibilityFilter.Value,
                _galleryPreferences.CategoryFilter.Value,
                _viewComponent.SearchText.Value);

            // For example, if the sort type changed since the last refresh, the hash differs and
            // the list starts from the top, even when the caller asked to keep the position.
            if (paramHash != _savedSearchParamHash)
                loadSavedPosition = false;

            // An unknown category name falls back to the popular category. The preference is set
            // without notification and the view selection is updated to match.
            if (_categoriesByName.TryGetValue(_galleryPreferences.CategoryFilter.Value, out var value))
            {
               CurrentCategory = value;
            }
            else
            {
                Debug.LogError($"Category not found: {_galleryPreferences.CategoryFilter.Value}");
                _galleryPreferences.CategoryFilter.SetValueWithoutNotify(_galleryCategoryService.PopularCategory.Name);
                _viewComponent.SelectedCategoryNameFilter.Value = _galleryCategoryService.PopularCategory.Name;
                // The popular category is always added by LoadCategoriesAsync, so this lookup
                // finds it once categories have loaded.
                CurrentCategory = _categoriesByName[_galleryCategoryService.PopularCategory.Name];
            }

            ConfigureVisibilityFilter(CurrentCategory);

            _modelHandler.Refresh(loadSavedPosition);
            // Stored only after the reload has been requested, so the next Refresh compares
            // against the parameters used here.
            _savedSearchParamHash = paramHash;
        }

        private void ConfigureVisibilityFilter(IGalleryCategory category)
        {
            // Activity categories hide the visibility filter. Main categories show it.
            var isMainCategory = !_activityNames.Contains(category.Name);

            _viewComponent.ShowVisibilityFilter = isMainCategory;
        }

        /// <summary>
        /// Presets for staff picks: public models only, most downloads first, any publish date.
        /// </summary>
        public void SetFiltersForStaffPicks()
        {
            _galleryPreferences.CategoryFilter.Value = GalleryCategoryFilter.StaffPicks.GetDisplayName();
            _galleryPreferences.VisibilityFilter.Value = GalleryVisibilityFilter.PublicModel;
            _galleryPreferences.SortType.Value = GalleryModelSortType.Downloads;
            _galleryPreferences.SortOrder.Value = SortOrder.Descending;
            _galleryPreferences.PublishDateFilter.Value = GalleryPublishDateFilter.AnyTime;
        }

        /// <summary>
        /// Deactivating first unsubscribes FiltersChanged while the preferences are reset. Activate
        /// then copies them into the view and refreshes once. Sort type and sort order are not
        /// reset.
        /// </summary>
        private void HandleViewComponentResetFiltersRequested()
        {
            Deactivate();
            
            // The stored default category is used unless it is empty, in which case the popular
            // category is used.
            var defaultCategoryToLoad = !string.IsNullOrEmpty(_galleryPreferences.CategoryFilter.DefaultValue)
                ? _galleryPreferences.CategoryFilter.DefaultValue
                : _galleryCategoryService.PopularCategory.Name;
            _galleryPreferences.CategoryFilter.Value = defaultCategoryToLoad;
            _galleryPreferences.VisibilityFilter.Value = _galleryPreferences.VisibilityFilter.DefaultValue;
            _galleryPreferences.PublishDateFilter.Value = _galleryPreferences.PublishDateFilter.DefaultValue;
            
            Activate();
        }

        private async UniTaskVoid LoadCategoriesAsync()
        {
            // Turned on while categories load. The handler's loading callback controls it
            // afterwards.
            _viewComponent.IsLoadingModels = true;
            
            // HACK: It appears that the _galleryCategoryService can sometimes fail to initialize, so this is
            // a failsafe in those cases.
            IReadOnlyList<IGalleryCategory> activityCategories;
            try
            {
                await _galleryCategoryService.WaitUntilInitializedAsync();
                activityCategories = _galleryCategoryService.ActivityCategories;
            }
            catch (OperationCanceledException)
            {
                // If the wait is cancelled, only the main categories are offered.
                activityCategories = new List<IGalleryCategory>();
            }

            _categoriesByName = new Dictionary<string, IGalleryCategory>();
            var mainCategories = new List<string>();
            _activityNames = new List<string>();

            // The main categories are passed to the view in the order they are added here.
            AddCategory(_galleryCategoryService.StaffPicksCategory, mainCategories);
            AddCategory(_galleryCategoryService.PopularCategory, mainCategories);
            AddCategory(_galleryCategoryService.VehiclesCategory, mainCategories);
            AddCategory(_galleryCategoryService.SpaceCategory, mainCategories);
            AddCategory(_galleryCategoryService.MechaCategory, mainCategories);
            AddCategory(_galleryCategoryService.BuildingCategory, mainCategories);
            AddCategory(_galleryCategoryService.AnimalCategory, mainCategories);
            AddCategory(_galleryCategoryService.CharacterCategory, mainCategories);
            AddCategory(_galleryCategoryService.SeasonalCategory, mainCategories);
            AddCategory(_galleryCategoryService.LifeCategory, mainCategories);
            AddCategory(_galleryCategoryService.MiscCategory, mainCategories);
            
            foreach (var category in activityCategories)
            {
                // An activity whose name matches a main category makes AddCategory throw.
                AddCategory(category, _activityNames);
            }

            _viewComponent.MainCategories = mainCategories.ToArray();
            _viewComponent.GalleryActivities = _activityNames.ToArray();

            var initialCategory = _galleryPreferences.CategoryFilter.Value;
            // An empty or unknown saved category is replaced by the popular category before the
            // first refresh.
            if (string.IsNullOrEmpty(initialCategory) || !_categoriesByName.ContainsKey(initialCategory))
            {
                _galleryPreferences.CategoryFilter.SetValueWithoutNotify(_galleryCategoryService.PopularCategory.Name);
                _viewComponent.SelectedCategoryNameFilter.Value = _galleryCategoryService.PopularCategory.Name;
            }

            // Asks to keep the scroll position, but Refresh drops that request when the parameter
            // hash differs from the one saved last time.
            Refresh(true);
        }

        private void AddCategory(IGalleryCategory category, List<string> nameList)
        {
            var name = category.Name;
            // Dictionary.Add throws ArgumentException on a duplicate category name.
            _categoriesByName.Add(name, category);
            nameList.Add(name);
        }

        private void HandleViewComponentLoadMoreModelsRequested()
        {
            _modelHandler.FetchMoreModels();
        }

        private void OnLoginStateChanged(LoginStateChangedSignal evt)
        {
            // A login change only re-checks liked status. It does not reload the pages.
            _modelHandler.UpdateLikedStatus();
        }
    }
}
