/*
 * Shows the signed-in user's liked models on the home screen. It loads pages of those models
 * through IGalleryModelService, filtered and sorted by the stored gallery preferences, and hands
 * them to a PagedGalleryModelHandler that fills the view's item list. The filter and sort
 * selectors sit on a parent view that is shared with the My Studio tab. A choice made there is
 * written back into the preferences, and a FiltersChanged event or a login change clears the list
 * and reloads it from the start. Deactivate removes every subscription that Activate adds, so the
 * shared view's events reach this controller only between those two calls.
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

namespace Script.UI_Script.Toolkit.Controllers.HomeScreen
{
    public class HomeScreenMyLikesTabController : IHomeScreenMyLikesTabController
    {
        private readonly SignalBus _signalBus;
        private readonly IHomeScreenGalleryPreferences _galleryPreferences;
        private readonly IGalleryModelService _galleryModelService;
        private readonly IBffAccessTokenService _tokenService;
        /// <summary>
        /// Created once in the constructor. This controller drives it only through Clear, Refresh,
        /// FetchMoreModels and Deactivate, and the handler gets its pages from RequestModels.
        /// </summary>
        private readonly PagedGalleryModelHandler _modelHandler;

        private readonly IHomeScreenController _homeScreenController;
        private readonly IHomeScreenMyLikesTabViewComponent _viewComponent;
        private readonly IHomeScreenMyStudioAndMyLikesTabViewComponent _parentViewComponent;

        public HomeScreenMyLikesTabController(
            IHomeScreenController homeScreenController,
            IHomeScreenMyStudioAndMyLikesTabViewComponent parentViewComponent,
            IHomeScreenMyLikesTabViewComponent viewComponent,
            IWebCache<Texture2D> textureCache,
            IBffAccessTokenService tokenService,
            IPriviNexLoginDialogService loginDialogService,
            IGalleryItemController.Factory galleryItemControllerFactory,
            SignalBus signalBus,
            IGalleryModelService galleryModelService,
            IHomeScreenGalleryPreferences galleryPreferences)
        {
            _signalBus = signalBus;
            _galleryPreferences = galleryPreferences;
            _galleryModelService = galleryModelService;
            _tokenService = tokenService;

            _homeScreenController = homeScreenController;
            _viewComponent = viewComponent;
            _parentViewComponent = parentViewComponent;
            // The lambdas send the handler's loading flag and total model count to the shared
            // parent view. A chosen item opens through GoToModelDetails, and RequestModels is the
            // handler's source of pages.
            _modelHandler = new PagedGalleryModelHandler(
                tokenService,
                loginDialogService,
                galleryItemControllerFactory,
                galleryModelService,
                _viewComponent.GalleryItems,
                textureCache,
                val => _parentViewComponent.IsLoadingModels = val,
                homeScreenController.GoToModelDetails,
                val => _parentViewComponent.TotalModelCount = val,
                RequestModels);
        }

        /// <summary>
        /// Requests every listed page at once and returns the pages keyed by page number. For
        /// example, pages [3, 4] with pageSize 20 start two GetMyLikedModelsAsync calls, and the
        /// result holds entries 3 and 4. A page whose response is null is left out of ModelPages.
        /// TotalCount keeps the value from whichever non-null response finished last, or 0 if every
        /// response was null. If a page number is listed twice, Dictionary.Add throws on the second
        /// copy.
        /// </summary>
        private async UniTask<ModelResult<GalleryModel>> RequestModels(List<int> pages, int pageSize)
        {
            var modelPages = new Dictionary<int, GalleryModel[]>();
            var tasks = new List<UniTask>();
            var totalCount = 0;

            foreach (var page in pages)
            {
                // The preference values are read when each request is built, so a reload after
                // FiltersChanged uses the new filters.
                tasks.Add(_galleryModelService.GetMyLikedModelsAsync(
                    page, 
                    pageSize, 
                    _galleryPreferences.PublishDateFilter.Value,
                    _galleryPreferences.SortType.Value,
                    _galleryPreferences.SortOrder.Value,
                    _galleryPreferences.VisibilityFilter.Value)
                    .ContinueWith(modelList =>
                    {
                        if (modelList == null) return;

                        // Page continuations can finish in any order, so the count and the
                        // dictionary entry are written under one lock.
                        lock (modelPages)
                        {
                            totalCount = modelList.TotalCount;
                            modelPages.Add(page, modelList.Items);
                        }
                    }));
            }
            // The result is assembled only after all page requests have completed.
            await UniTask.WhenAll(tasks);

            return new ModelResult<GalleryModel> { TotalCount = totalCount, ModelPages = modelPages };
        }

        /// <summary>
        /// The stored preferences are copied into the parent view's selectors before their
        /// ValueChanged handlers are attached, so these writes are not echoed back into the
        /// preferences. After subscribing, the list is loaded with loadSavedPosition set to true.
        /// </summary>
        public void Activate()
        {
            _parentViewComponent.SelectedSortType.Value = _galleryPreferences.SortType.Value;
            _parentViewComponent.SelectedSortOrder.Value = _galleryPreferences.SortOrder.Value;
            _parentViewComponent.SelectedVisibilityFilter.Value = _galleryPreferences.VisibilityFilter.Value;
            _parentViewComponent.SelectedPublishedFilter.Value = _galleryPreferences.PublishDateFilter.Value;

            _galleryPreferences.FiltersChanged += HandleGalleryPreferencesFiltersChanged;
            _parentViewComponent.ResetFiltersRequested += HandleParentViewComponentResetFiltersRequested;
            _parentViewComponent.NoResultsActionRequested += HandleParentViewComponentNoResultsActionButtonPressed;
            _parentViewComponent.LoadMoreModelsRequested += HandleViewComponentLoadMoreModelsRequested;

            _signalBus.Subscribe<LoginStateChangedSignal>(HandleLoginStateChanged);
            _parentViewComponent.SelectedSortType.ValueChanged += HandleSelectedSortTypeValueChanged;
            _parentViewComponent.SelectedSortOrder.ValueChanged += HandleSelectedSortOrderValueChanged;
            _parentViewComponent.SelectedVisibilityFilter.ValueChanged += HandleSelectedVisibilityFilterValueChanged;
            _parentViewComponent.SelectedPublishedFilter.ValueChanged += HandleSelectedPublishedFilterValueChanged;

            Refresh(true);
        }

        /// <summary>
        /// Undoes each of the nine subscriptions made in Activate, then deactivates the model
        /// handler.
        /// </summary>
        public void Deactivate()
        {
            _galleryPreferences.FiltersChanged -= HandleGalleryPreferencesFiltersChanged;
            _parentViewComponent.ResetFiltersRequested -= HandleParentViewComponentResetFiltersRequested;
            _parentViewComponent.NoResultsActionRequested -= HandleParentViewComponentNoResultsActionButtonPressed;
            _parentViewComponent.LoadMoreModelsRequested -= HandleViewComponentLoadMoreModelsRequested;

            _signalBus.Unsubscribe<LoginStateChangedSignal>(HandleLoginStateChanged);
            _parentViewComponent.SelectedSortType.ValueChanged -= HandleSelectedSortTypeValueChanged;
            _parentViewComponent.SelectedSortOrder.ValueChanged -= HandleSelectedSortOrderValueChanged;
            _parentViewComponent.SelectedVisibilityFilter.ValueChanged -= HandleSelectedVisibilityFilterValueChanged;
            _parentViewComponent.SelectedPublishedFilter.ValueChanged -= HandleSelectedPublishedFilterValueChanged;
            _modelHandler.Deactivate();
        }

        /// <summary>
        /// The list is always cleared first, so a signed-out user sees an empty list and no request
        /// is made. Only a logged-in user gets a reload, and loadSavedPosition is passed through to
        /// the handler.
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
        /// Paging on demand is left entirely to the model handler.
        /// </summary>
        private void HandleViewComponentLoadMoreModelsRequested()
        {
            _modelHandler.FetchMoreModels();
        }

        /// <summary>
        /// Each selector handler only stores the new value in the matching preference. No reload
        /// starts here; any reload arrives through FiltersChanged.
        /// </summary>
        private void HandleSelectedPublishedFilterValueChanged(GalleryPublishDateFilter oldValue, GalleryPublishDateFilter newValue)
        {
            _galleryPreferences.PublishDateFilter.Value = newValue;
        }

        private void HandleSelectedSortOrderValueChanged(SortOrder oldValue, SortOrder newValue)
        {
            _galleryPreferences.SortOrder.Value = newValue;
        }

        private void HandleSelectedSortTypeValueChanged(GalleryModelSortType oldValue, GalleryModelSortType newValue)
        {
            _galleryPreferences.SortType.Value = newValue;
        }

        private void HandleSelectedVisibilityFilterValueChanged(GalleryVisibilityFilter oldValue, GalleryVisibilityFilter newValue)
        {
            _galleryPreferences.VisibilityFilter.Value = newValue;
        }

        /// <summary>
        /// Resets only the visibility and publish-date filters and leaves the sort type and sort
        /// order unchanged. Deactivate runs first so that the preference writes reach none of this
        /// controller's handlers. Activate then shows the defaults in the view and reloads once.
        /// </summary>
        private void HandleParentViewComponentResetFiltersRequested()
        {
            Deactivate();
            _galleryPreferences.VisibilityFilter.Value = _galleryPreferences.VisibilityFilter.DefaultValue;
            _galleryPreferences.PublishDateFilter.Value = _galleryPreferences.PublishDateFilter.DefaultValue;
            Activate();
        }

        /// <summary>
        /// On this tab the parent view's no-results action opens the gallery.
        /// </summary>
        private void HandleParentViewComponentNoResultsActionButtonPressed()
        {
            _homeScreenController.GoToGallery();
        }

        /// <summary>
        /// Login changes and filter changes both reload from the start with loadSavedPosition set
        /// to false, unlike Activate.
        /// </summary>
        private void HandleLoginStateChanged(LoginStateChangedSignal evt)
        {
            Refresh(false);
        }

        private void HandleGalleryPreferencesFiltersChanged()
        {
            Refresh(false);
        }
    }
}
