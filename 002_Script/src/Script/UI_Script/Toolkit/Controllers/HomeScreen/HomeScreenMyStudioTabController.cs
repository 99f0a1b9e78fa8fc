/*
 * Shows the user's own models in the My Studio list. It loads pages through GetMyModelsAsync using
 * the stored my-models sort type, the sort order and the publish-status filter, and gives them to
 * a PagedMyStudioModelHandler that fills the view's item list. It works like the My Likes tab
 * controller: selectors on the shared parent view write into the preferences, and a FiltersChanged
 * event or a login change clears and reloads the list. SortOrder is the same preference that the
 * My Likes tab reads and writes, so a sort order chosen in one sub-tab carries over to the other.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Script.Preference;
using Script.Services;
using Script.UI_Script.Toolkit.Views.HomeScreen;
using Studio.Application.Services;
using Studio.Application.Signals;
using Studio.DataModel.BackendData;
using Studio.UI.Components;
using UnityEngine;
using Zenject;
using Task = System.Threading.Tasks.Task;

namespace Script.UI_Script.Toolkit.Controllers.HomeScreen
{
    public class HomeScreenMyStudioTabController : IHomeScreenMyStudioTabController
    {
        private readonly SignalBus _signalBus;
        private readonly IHomeScreenGalleryPreferences _galleryPreferences;
        private readonly IGalleryModelService _galleryModelService;
        private readonly IBffAccessTokenService _tokenService;
        /// <summary>
        /// Created in the constructor and driven only through Clear, Refresh, FetchMoreModels and
        /// Deactivate. It gets its pages from RequestModels.
        /// </summary>
        private readonly PagedMyStudioModelHandler _modelHandler;

        private readonly IHomeScreenController _homeScreenController;
        private readonly IHomeScreenMyStudioAndMyLikesTabViewComponent _parentViewComponent;

        public HomeScreenMyStudioTabController(
            IHomeScreenController homeScreenController,
            IHomeScreenMyStudioAndMyLikesTabViewComponent parentViewComponent, 
            IHomeScreenMyStudioTabViewComponent viewComponent, 
            IWebCache<Texture2D> textureCache,
            SignalBus signalBus,
            IBffAccessTokenService tokenService,
            IGalleryModelService galleryModelService,
            IMyStudioItemController.Factory myStudioItemControllerFactory,
            IHomeScreenGalleryPreferences galleryPreferences)
        {
            _homeScreenController = homeScreenController;
            _parentViewComponent = parentViewComponent;
            _signalBus = signalBus;
            _tokenService = tokenService;
            _galleryModelService = galleryModelService;
            _galleryPreferences = galleryPreferences;
            // Unlike the gallery handler, this one receives no token service and no login dialog
            // service. The lambdas write the loading flag and total count into the parent view
            // shared with My Likes, and chosen items open through GoToModelDetails.
            _modelHandler = new PagedMyStudioModelHandler(
                myStudioItemControllerFactory,
                viewComponent.MyStudioItems,
                textureCache, 
                val => parentViewComponent.IsLoadingModels = val,
                homeScreenController.GoToModelDetails,
                val => parentViewComponent.TotalModelCount = val,
                RequestModels);
        }

        /// <summary>
        /// Requests every listed page at once and collects the pages by page number. For example,
        /// pages [1, 2] with pageSize 30 start two GetMyModelsAsync calls, and the result holds
        /// entries 1 and 2. A null response drops its page from ModelPages. TotalCount comes from
        /// the last non-null response to finish, or stays 0 if there was none. If a page number is
        /// listed twice, Dictionary.Add throws on the second copy.
        /// </summary>
        private async UniTask<ModelResult<GalleryModel>> RequestModels(List<int> pages, int pageSize)
        {
            var modelPages = new Dictionary<int, GalleryModel[]>();
            var tasks = new List<UniTask>();
            var totalCount = 0;

            foreach (var page in pages)
            {
                // The filter and sort values are read when each request is built, so a reload
                // after FiltersChanged already uses the new values.
                tasks.Add(_galleryModelService.GetMyModelsAsync(
                        page, 
                        pageSize, 
                        _galleryPreferences.MyModelsSortType.Value,
                        _galleryPreferences.SortOrder.Value,
                        _galleryPreferences.MyModelsPublishStatusFilter.Value)
                    .ContinueWith(modelList =>
                    {
                        if (modelList == null) return;

                        // Continuations for different pages can finish in any order, so both
                        // writes are made under one lock on the dictionary.
                        lock (modelPages)
                        {
                            totalCount = modelList.TotalCount;
                            modelPages.Add(page, modelList.Items);
                        }
                    }));
            }
            // The result is built only after every page request has completed.
            await UniTask.WhenAll(tasks);

            return new ModelResult<GalleryModel> { TotalCount = totalCount, ModelPages = modelPages };
        }

        /// <summary>
        /// The my-models sort type, sort order and publish status are pushed into the parent view
        /// before any ValueChanged handler is attached, so these writes are not echoed back into
        /// the preferences. After subscribing, the list is loaded with the saved position.
        /// </summary>
        public void Activate()
        {
            _parentViewComponent.SelectedMyModelsSortType.Value = _galleryPreferences.MyModelsSortType.Value;
            _parentViewComponent.SelectedSortOrder.Value = _galleryPreferences.SortOrder.Value;
            _parentViewComponent.SelectedPublishStatus.Value = _galleryPreferences.MyModelsPublishStatusFilter.Value;
            
            _galleryPreferences.FiltersChanged += HandleGalleryPreferencesFiltersChanged;
            _parentViewComponent.ResetFiltersRequested += HandleParentViewComponentResetFiltersRequested;
            _parentViewComponent.NoResultsActionRequested += HandleParentViewComponentNoResultsActionRequested;
            _parentViewComponent.LoadMoreModelsRequested += HandleViewComponentLoadMoreModelsRequested;
            
            _signalBus.Subscribe<LoginStateChangedSignal>(HandleLoginStateChanged);
            _parentViewComponent.SelectedMyModelsSortType.ValueChanged += HandleSelectedSortTypeValueChanged;
            _parentViewComponent.SelectedSortOrder.ValueChanged += HandleSelectedSortOrderValueChanged;
            _parentViewComponent.SelectedPublishStatus.ValueChanged += HandleSelectedPublishStatusValueChanged;

            Refresh(true);
        }

        /// <summary>
        /// Removes the same eight subscriptions that Activate adds, though in a different order,
        /// then deactivates the model handler.
        /// </summary>
        public void Deactivate()
        {
            _signalBus.Unsubscribe<LoginStateChangedSignal>(HandleLoginStateChanged);
            _galleryPreferences.FiltersChanged -= HandleGalleryPreferencesFiltersChanged;
            _parentViewComponent.ResetFiltersRequested -= HandleParentViewComponentResetFiltersRequested;
            _parentViewComponent.NoResultsActionRequested -= HandleParentViewComponentNoResultsActionRequested;
            _parentViewComponent.LoadMoreModelsRequested -= HandleViewComponentLoadMoreModelsRequested;
            _parentViewComponent.SelectedMyModelsSortType.ValueChanged -= HandleSelectedSortTypeValueChanged;
            _parentViewComponent.SelectedSortOrder.ValueChanged -= HandleSelectedSortOrderValueChanged;
            _parentViewComponent.SelectedPublishStatus.ValueChanged -= HandleSelectedPublishStatusValueChanged;
            _modelHandler.Deactivate();
        }

        /// <summary>
        /// Clearing comes first, so a signed-out user is left with an empty list and no request is
        /// made. Only when logged in does the handler reload, receiving loadSavedPosition.
        /// </summary>
        private void Refresh(bool loadSavedPosition)
        {
            _modelHandler.Clear();
            if (!_tokenService.IsLoggedIn)
            {
                return;
            }
            _modelHandler.Refresh(loadSavedPosition);
        }

        /// <summary>
        /// Login changes and filter changes reload from the start with loadSavedPosition set to
        /// false.
        /// </summary>
        private void HandleLoginStateChanged(LoginStateChangedSignal evt)
        {
            Refresh(false);
        }

        private void HandleGalleryPreferencesFiltersChanged()
        {
            Refresh(false);
        }

        /// <summary>
        /// Resets only the publish-status filter; the sort settings are kept. Deactivating first
        /// keeps the preference write from reaching this controller's handlers, and Activate then
        /// shows the default and reloads once.
        /// </summary>
        private void HandleParentViewComponentResetFiltersRequested()
        {
            Deactivate();
            _galleryPreferences.MyModelsPublishStatusFilter.Value = _galleryPreferences.MyModelsPublishStatusFilter.DefaultValue;
            Activate();
        }

        /// <summary>
        /// On this tab the no-results action starts a new file. The returned UniTask is not
        /// awaited.
        /// </summary>
        private void HandleParentViewComponentNoResultsActionRequested()
        {
            _homeScreenController.CreateNewFile().Forget();
        }

        private void HandleViewComponentLoadMoreModelsRequested()
        {
            _modelHandler.FetchMoreModels();
        }

        /// <summary>
        /// Each selector handler only stores the new value in its preference. Any reload arrives
        /// through FiltersChanged.
        /// </summary>
        private void HandleSelectedSortTypeValueChanged(MyModelsSortType oldValue, MyModelsSortType newValue)
        {
            _galleryPreferences.MyModelsSortType.Value = newValue;
        }

        private void HandleSelectedSortOrderValueChanged(SortOrder oldValue, SortOrder newValue)
        {
            _galleryPreferences.SortOrder.Value = newValue;
        }

        private void HandleSelectedPublishStatusValueChanged(MyModelPublishStatus oldValue, MyModelPublishStatus newValue)
        {
            _galleryPreferences.MyModelsPublishStatusFilter.Value = newValue;
        }
    }
}
