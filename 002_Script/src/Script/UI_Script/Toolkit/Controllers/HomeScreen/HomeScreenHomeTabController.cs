/*
 * Builds and maintains the sections of a home screen tab: recently opened files, staff-picked
 * models, liked models, featured items and suggested LEGO sets. Activate subscribes to login
 * changes and starts LoadContent. LoadContent fills the recent files and tutorial banner at once,
 * then checks service availability once and runs the four online refreshes in parallel before
 * restoring the saved scroll position. Each section owns a controller list and a
 * CancellationTokenSource. Its Clear method cancels pending work and empties the view, and its
 * Refresh method clears first, so a newer load makes an older one stop. Deactivate saves the
 * scroll offset and clears every section.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Script.Services;
using Script.Services.Info;
using Script.Services.FeaturedItems;
using Script.Services.LEGOSetImport;
using Script.Supports.StudioPath;
using Script.UI_Script.Toolkit.Views;
using Script.UI_Script.Toolkit.Views.HomeScreen;
using Studio.Application.Services;
using Studio.Application.Signals;
using Studio.DataModel.BackendData;
using Studio.UI.Components;
using UnityEngine;
using Zenject;

namespace Script.UI_Script.Toolkit.Controllers.HomeScreen
{
    public class HomeScreenHomeTabController : IHomeScreenHomeTabController, ITabListener
    {
        /// <summary>
        /// Upper bounds per section: the staff pick request asks for one page of this size, and the
        /// display constants cap how many items each section turns into views.
        /// </summary>
        private const int k_StaffPickFetchCount = 10;
        private const int k_StaffPickDisplayCount = 9;
        private const int k_RecentFileDisplayCount = 6;
        private const int k_LikedModelDisplayCount = 6;
        private const int k_FeaturedItemDisplayCount = 6;
        
        private readonly IThirdPartyServicesStatusService _thirdPartyServicesStatusService;
        private readonly IBffAccessTokenService _tokenService;
        private readonly IAppLaunchIDService _launchIDService;
        private readonly SignalBus _signalBus;
        private readonly IGalleryModelService _galleryModelService;
        private readonly IHomeScreenController _homeScreenController;
        private readonly IHomeScreenHomeTabViewComponent _viewComponent;
        private readonly IWebCache<Texture2D> _textureCache;
        private readonly List<IGalleryItemController> _staffPickModelControllers = new();
        private readonly List<IGalleryItemController> _likedModelControllers = new();
        private readonly List<IRecentFileItemController> _recentFileItemControllers = new();
        private readonly List<IFeaturedItemController> _featuredItemControllers = new();
        private readonly List<ILEGOSetItemController> _LEGOSetItemControllers = new();
        private readonly IGalleryItemController.Factory _galleryItemControllerFactory;
        private readonly IRecentFileItemController.Factory _recentFileItemControllerFactory;
        private readonly IFeaturedItemController.Factory _featuredItemControllerFactory;
        private readonly ILEGOSetItemController.Factory _LEGOSetItemControllerFactory;
        private readonly ITutorialBannerController _tutorialBannerController;
        private readonly RecentlyOpenedModels _recentlyOpenedModels;
        private readonly IFeaturedItemService _featuredItemService;
        private readonly ILEGOSetSuggestionService _setSuggestionService;
        
        /// <summary>
        /// One source per section, set only while that section has a load in flight or shown items.
        /// Each Clear method cancels, disposes and nulls it, and each Refresh method replaces it.
        /// </summary>
        private CancellationTokenSource _updateStaffPicksCancellationToken;
        private CancellationTokenSource _updateLikedItemsCancellationToken;
        private CancellationTokenSource _loadRecentFilesCancellationToken;
        private CancellationTokenSource _loadFeaturedItemsCancellationToken;
        private CancellationTokenSource _loadLEGOSetItemsCancellationToken;
        /// <summary>
        /// Stays 0 until the first Deactivate, so the first activation never restores a scroll
        /// offset.
        /// </summary>
        private float _savedScrollPosition;
        private readonly GalleryModelLikeStatusUpdater _galleryModelLikeStatusUpdater;
        /// <summary>
        /// Full path of the Sample folder under the app directory, compared as a prefix against
        /// recent file paths to flag sample models.
        /// </summary>
        private readonly string _sampleDirectory;
        /// <summary>
        /// Result of the availability check made in LoadContent. Refreshes triggered later by login
        /// changes reuse this value without checking again.
        /// </summary>
        private bool _isOnline;

        /// <summary>
        /// Injection entry point: takes the whole Preferences object and forwards only its
        /// RecentlyOpenedModels to the public constructor, which can also be called directly with a
        /// list.
        /// </summary>
        [Inject]
        private HomeScreenHomeTabController(
            IThirdPartyServicesStatusService thirdPartyServicesStatusService,
            IBffAccessTokenService tokenService,
            IPriviNexLoginDialogService loginDialogService,
            ITutorialBannerController.Factory tutorialBannerControllerFactory,
            IRecentFileItemController.Factory recentFileItemControllerFactory,
            IGalleryItemController.Factory galleryItemControllerFactory,
            IFeaturedItemController.Factory featuredItemControllerFactory,
            ILEGOSetItemController.Factory LEGOSetItemControllerFactory,
            IAppLaunchIDService launchIDService,
            SignalBus signalBus,
            IGalleryModelService galleryModelService,
            AppDirectory appDirectory,
            Preferences preferences,
            IFeaturedItemService featuredItemService,
            ILEGOSetSuggestionService setSuggestionService,
            IHomeScreenController homeScreenController,
            IHomeScreenHomeTabViewComponent viewComponent,
            IWebCache<Texture2D> textureCache
        ) : this(
            thirdPartyServicesStatusService,
            tokenService,
            loginDialogService,
            tutorialBannerControllerFactory,
            recentFileItemControllerFactory,
            galleryItemControllerFactory,
            featuredItemControllerFactory,
            LEGOSetItemControllerFactory,
            launchIDService,
            signalBus,
            galleryModelService,
            appDirectory,
            preferences.RecentlyOpenedModels,
            featuredItemService,
            setSuggestionService,
            homeScreenController,
            viewComponent,
            textureCache
        )
        {

        }

        /// <summary>
        /// Stores dependencies, creates the tutorial banner controller for the banner view and
        /// subscribes to the three "view more" buttons. These button subscriptions last for the
        /// controller's lifetime, unlike the login subscription, which only lasts between Activate
        /// and Deactivate.
        /// </summary>
        public HomeScreenHomeTabController(
            IThirdPartyServicesStatusService thirdPartyServicesStatusService,
            IBffAccessTokenService tokenService,
            IPriviNexLoginDialogService loginDialogService,
            ITutorialBannerController.Factory tutorialBannerControllerFactory,
            IRecentFileItemController.Factory recentFileItemControllerFactory,
            IGalleryItemController.Factory galleryItemControllerFactory,
            IFeaturedItemController.Factory featuredItemControllerFactory,
            ILEGOSetItemController.Factory LEGOSetItemControllerFactory,
            IAppLaunchIDService launchIDService,
            SignalBus signalBus,
            IGalleryModelService galleryModelService,
            AppDirectory appDirectory,
            RecentlyOpenedModels recentlyOpenedModels,
            IFeaturedItemService featuredItemService,
            ILEGOSetSuggestionService setSuggestionService,
            IHomeScreenController homeScreenController,
            IHomeScreenHomeTabViewComponent viewComponent,
            IWebCache<Texture2D> textureCache
            )
        {
            _thirdPartyServicesStatusService = thirdPartyServicesStatusService;
            _tokenService = tokenService;
            _tutorialBannerController = tutorialBannerControllerFactory.Create(viewComponent.TutorialBannerViewComponent);
            _recentFileItemControllerFactory = recentFileItemControllerFactory;
            _galleryItemControllerFactory = galleryItemControllerFactory;
            _featuredItemControllerFactory = featuredItemControllerFactory;
            _LEGOSetItemControllerFactory = LEGOSetItemControllerFactory;
            _launchIDService = launchIDService;
            _signalBus = signalBus;
            _galleryModelService = galleryModelService;
            _recentlyOpenedModels = recentlyOpenedModels;
            _featuredItemService = featuredItemService;
            _setSuggestionService = setSuggestionService;
            _homeScreenController = homeScreenController;
            _viewComponent = viewComponent;
            _textureCache = textureCache;
            // GetFullPath normalises separators and relative segments, so the StartsWith check in
            // LoadRecentFiles compares two full paths in the same form.
            _sampleDirectory = Path.GetFullPath(Path.Combine(appDirectory.Path, "Sample"));
            // One updater is shared by every staff pick and liked item controller.
            // OnLoginStateChanged also uses it to refresh the staff picks' like flags.
            _galleryModelLikeStatusUpdater = new GalleryModelLikeStatusUpdater(tokenService, loginDialogService, _galleryModelService);

            _viewComponent.ViewMoreStaffPicksButtonPressed += HandleViewComponentViewMoreStaffPicksButtonPressed;
            _viewComponent.ViewMoreLikedItemsButtonPressed += HandleViewComponentViewMoreLikedItemsButtonPressed;
            _viewComponent.ViewMoreLEGOSetsButtonPressed += HandleViewComponentViewMoreLEGOSetsButtonPressed;
        }

        /// <summary>
        /// Subscribes before loading, so a login change during the load also refreshes the liked
        /// and LEGO set sections. LoadContent is started without being awaited.
        /// </summary>
        public void Activate()
        {
            _signalBus.Subscribe<LoginStateChangedSignal>(OnLoginStateChanged);
            LoadContent().Forget();
        }

        /// <summary>
        /// Runs synchronously up to the first await, so the banner and recent files appear before
        /// any network call. If any refresh throws a TaskCanceledException, for example because
        /// Deactivate cleared a section mid-load, WhenAll faults and the scroll restore is skipped.
        /// </summary>
        private async UniTaskVoid LoadContent()
        {
            ActivateTutorialBanner();
            LoadRecentFiles();
            
            // Decides once for this activation whether the online sections fetch anything. When it
            // returns false, they clear and stay hidden or empty.
            _isOnline = await _thirdPartyServicesStatusService.IsPriviNexServiceAvailableAsync();
            var staffPicksTask = RefreshStaffPicksAsync();
            var likedItemsTask = RefreshLikedItemsAsync();
            var featuredItemsTask = RefreshFeaturedItemsAsync();
            var LEGOSetItemsTask = RefreshLEGOSetItemsAsync();
            
            await UniTask.WhenAll(staffPicksTask, likedItemsTask, featuredItemsTask, LEGOSetItemsTask);
            
            // Item layout may finish in LateUpdate
            // scrolling may not be applied correctly if item layout is not done
            await UniTask.NextFrame();
            
            // A positive offset is applied only after every section has been rebuilt. Otherwise,
            // restoring it against half-filled content could clamp it.
            if (_savedScrollPosition > 0)
            {
                _viewComponent.ScrollPosition = _savedScrollPosition;
            }
        }

        /// <summary>
        /// Unsubscribes first so a login signal cannot start new refreshes after the sections are
        /// cleared. The scroll offset is read before the lists are emptied.
        /// </summary>
        public void Deactivate()
        {
            _signalBus.Unsubscribe<LoginStateChangedSignal>(OnLoginStateChanged);
            _savedScrollPosition = _viewComponent.ScrollPosition;
            
            DeactivateTutorialBanner();
            ClearStaffPicks();
            ClearLikedItems();
            ClearRecentFiles();
            ClearFeaturedItems();
            ClearLEGOSetItems();
        }

        private void HandleViewComponentViewMoreStaffPicksButtonPressed()
        {
            _homeScreenController.GoToStaffPicks();
        }


        private void HandleViewComponentViewMoreLikedItemsButtonPressed()
        {
            _homeScreenController.GoToLikedDesignsTab();
        }

        private void HandleViewComponentViewMoreLEGOSetsButtonPressed()
        {
            _homeScreenController.GoToLEGOSetsTab();
        }

        /// <summary>
        /// Staff picks are not refetched; only their liked flags are updated, using the current
        /// staff pick token. That token is non-null whenever the list is non-empty, because both
        /// are set during a refresh and reset together in ClearStaffPicks. Liked items and LEGO
        /// sets are fetched again in full.
        /// </summary>
        private void OnLoginStateChanged(LoginStateChangedSignal evt)
        {
            if (_staffPickModelControllers.Count > 0)
            {
                _galleryModelLikeStatusUpdater
                    .UpdateModelsLikedStatus(_staffPickModelControllers, _updateStaffPicksCancellationToken.Token);
            }
            
            RefreshLikedItemsAsync().Forget();
            RefreshLEGOSetItemsAsync().Forget();
        }

        private void TutorialBannerController_Launched()
        {
            _homeScreenController.GoToTutorial();
        }

        /// <summary>
        /// Paired with DeactivateTutorialBanner, which removes the same handler, so repeated
        /// activations do not stack LaunchTutorial subscriptions.
        /// </summary>
        private void ActivateTutorialBanner()
        {
            _tutorialBannerController.LaunchTutorial += TutorialBannerController_Launched;
            _tutorialBannerController.Activate();
        }
        
        private void DeactivateTutorialBanner()
        {
            _tutorialBannerController.LaunchTutorial -= TutorialBannerController_Launched;
            _tutorialBannerController.Deactivate();
        }

        /// <summary>
        /// Cancels any pending file info updates before disposing the item controllers, so no
        /// update writes into a view that has been cleared.
        /// </summary>
        private void ClearRecentFiles()
        {
            _loadRecentFilesCancellationToken?.Cancel();
            _loadRecentFilesCancellationToken?.Dispose();
            _loadRecentFilesCancellationToken = null;
            
            _viewComponent.RecentFileItems.ClearItems();
            
            foreach (var controller in _recentFileItemControllers)
            {
                controller.Dispose();
            }
            _recentFileItemControllers.Clear();
        }

        /// <summary>
        /// Builds at most k_RecentFileDisplayCount items, newest first, and starts a file info
        /// update for each one without awaiting it.
        /// </summary>
        private void LoadRecentFiles()
        {
            ClearRecentFiles();
            
            var cancellationTokenSource = _loadRecentFilesCancellationToken = new CancellationTokenSource();
            var recentlyOpenedModelPathList = _recentlyOpenedModels.RecentlyOpenedModelPathList;
            // For example, with 8 stored paths only 6 items are built; with 2 stored paths, 2 are
            // built.
            var itemCount = Mathf.Min(k_RecentFileDisplayCount, recentlyOpenedModelPathList.Count);
            
            for (var i = 0; i < itemCount; ++i)
            {
                // Indexes from the end of the list: i = 0 takes the last path. With 8 paths, the
                // items show paths 7, 6, 5, 4, 3 and 2 in that order.
                var filePath = recentlyOpenedModelPathList[^(i + 1)];
                var fileName = Path.GetFileName(filePath);
                // Both sides are full paths, so a relative or differently formatted path still
                // matches when it points inside the Sample folder.
                var isSample = Path.GetFullPath(filePath).StartsWith(_sampleDirectory);
                var viewComponent = _viewComponent.RecentFileItems.CreateItem(new()
                {
                    IsSample = isSample,
                    Name = fileName,
                    Thumbnail = null,
                });

                var controller = _recentFileItemControllerFactory.Create(viewComponent, new()
                {
                    FilePath = filePath
                }, _homeScreenController);
                controller.UpdateFileInfoAsync(cancellationTokenSource.Token).Forget();
                _recentFileItemControllers.Add(controller);
            }
        }
        
        /// <summary>
        /// Staff pick controllers are dropped from the list without a Dispose call, unlike the
        /// recent file and featured item controllers.
        /// </summary>
        private void ClearStaffPicks()
        {
            _updateStaffPicksCancellationToken?.Cancel();
            _updateStaffPicksCancellationToken?.Dispose();
            _updateStaffPicksCancellationToken = null;
            
            _viewComponent.StaffPickItems.ClearItems();
            _staffPickModelControllers.Clear();
        }

        /// <summary>
        /// Hides the section until at least one model arrives. Offline, it returns with the section
        /// hidden and no token created.
        /// </summary>
        private async UniTask RefreshStaffPicksAsync()
        {
            ClearStaffPicks();
            _viewComponent.ShowStaffPicks = false;
            
            if (_isOnline == false)
            {
                return;
            }

            _updateStaffPicksCancellationToken = new();
            // The source is kept in a local because the field may be nulled or replaced by a later
            // Clear. The check after the await must test the source that belongs to this call.
            var cancellationTokenSource = _updateStaffPicksCancellationToken;
            var result = await _galleryModelService.GetStaffPickedModelsAsync(
                1,
                k_StaffPickFetchCount,
                GalleryModelSortType.Likes,
                SortOrder.Descending,
                GalleryPublishDateFilter.AnyTime,
                GalleryVisibilityFilter.PublicModel,
                "",
                _updateStaffPicksCancellationToken.Token
            );

            // A cancelled load throws instead of returning, so results that arrive after a newer
            // refresh or a Deactivate are never turned into views. The exception also reaches the
            // WhenAll in LoadContent.
            if (cancellationTokenSource.IsCancellationRequested)
            {
                throw new TaskCanceledException();
            }

            if (result == null || result.Items?.Length == 0)
            {
                return;
            }

            _viewComponent.ShowStaffPicks = true;

            var models = result.Items;
            
            // Shuffle items in-place
            var rng = new System.Random(_launchIDService.CurrentAppLaunchID.GetHashCode());
            for (var i = 0; i < models.Length; ++i)
            {
                var j = rng.Next(i, models.Length);
                (models[i], models[j]) = (models[j], models[i]);
            }

            // At most k_StaffPickDisplayCount of the shuffled models are shown. One extra model is
            // fetched so the shuffle can draw from a slightly larger pool.
            for (var i = 0; i < models.Length && i < k_StaffPickDisplayCount; ++i)
            {
                var model = models[i];
                var viewComponent = _viewComponent.StaffPickItems.CreateItem(default);
                var controller = _galleryItemControllerFactory.Create(
                    model,
                    _galleryModelLikeStatusUpdater,
                    _textureCache);
                controller.ViewComponent = viewComponent;
                // The image load uses the same token as the fetch, so ClearStaffPicks also cancels
                // the image loads of this batch.
                controller.UpdateImage(cancellationTokenSource.Token).Forget();
                // Captures the model of this iteration, so each item opens its own details.
                controller.OpenDetailsRequested += () => _homeScreenController.GoToModelDetails(model);
                _staffPickModelControllers.Add(controller);
            }
        }

        private void ClearLikedItems()
        {
            _updateLikedItemsCancellationToken?.Cancel();
            _updateLikedItemsCancellationToken?.Dispose();
            _updateLikedItemsCancellationToken = null;
            
            _viewComponent.LikedItems.ClearItems();
            _likedModelControllers.Clear();
        }

        /// <summary>
        /// Public, so callers can refresh this section outside a login change. It shows nothing
        /// offline or when the token service reports no login. It requests only the first page,
        /// sized to the display count, so every returned model is shown.
        /// </summary>
        public async UniTask RefreshLikedItemsAsync()
        {
            ClearLikedItems();
            _viewComponent.ShowLikedItems = false;
            
            if (_isOnline == false || !_tokenService.IsLoggedIn)
            {
                return;
            }

            _updateLikedItemsCancellationToken = new();
            var cancellationTokenSource = _updateLikedItemsCancellationToken;
            var result = await _galleryModelService.GetMyLikedModelsAsync(
                1,
                k_LikedModelDisplayCount,
                GalleryPublishDateFilter.AnyTime,
                GalleryModelSortType.Likes,
                SortOrder.Descending,
                GalleryVisibilityFilter.PublicModel,
                GalleryCategoryFilter.All,
                "",
                _updateLikedItemsCancellationToken.Token
            );

            // Same stale-result guard as the staff picks: the source captured before the await
            // decides whether this call's result is still wanted.
            if (cancellationTokenSource.IsCancellationRequested)
            {
                throw new TaskCanceledException();
            }

            var models = result.Items;
            if (models.Length == 0)
            {
                return;
            }
            
            _viewComponent.ShowLikedItems = true;

            foreach (var model in models)
            {
                var viewComponent = _viewComponent.LikedItems.CreateItem(default);
                var controller = _galleryItemControllerFactory.Create(
                    model,
                    _galleryModelLikeStatusUpdater,
                    _textureCache);
                controller.ViewComponent = viewComponent;
                controller.UpdateImage(cancellationTokenSource.Token).Forget();
                controller.OpenDetailsRequested += () => _homeScreenController.GoToModelDetails(model);
                _likedModelControllers.Add(controller);
            }
        }

        /// <summary>
        /// Featured item controllers are disposed after their token is cancelled, mirroring
        /// ClearRecentFiles.
        /// </summary>
        private void ClearFeaturedItems()
        {
            _loadFeaturedItemsCancellationToken?.Cancel();
            _loadFeaturedItemsCancellationToken?.Dispose();
            _loadFeaturedItemsCancellationToken = null;
            
            _viewComponent.FeaturedItems.ClearItems();
            foreach (var controller in _featuredItemControllers)
            {
                controller.Dispose();
            }
            _featuredItemControllers.Clear();
        }

        /// <summary>
        /// The section's visibility follows availability alone and is set before the fetch, so it
        /// stays visible while items load and even if none arrive.
        /// </summary>
        private async UniTask RefreshFeaturedItemsAsync()
        {
            ClearFeaturedItems();
            _viewComponent.ShowFeaturedItems = _isOnline;
            
            if (_isOnline == false)
            {
                return;
            }

            _loadFeaturedItemsCancellationToken = new();
            var cancellationTokenSource = _loadFeaturedItemsCancellationToken;
            var items = await _featuredItemService.GetItemsAsync(_loadFeaturedItemsCancellationToken.Token);

            if (cancellationTokenSource.IsCancellationRequested)
            {
                throw new TaskCanceledException();
            }

            // A null result leaves the section shown but empty. Up to k_FeaturedItemDisplayCount
            // items are taken from a non-null sequence.
            if (items is null)
            {
                return;
            }

            foreach (var item in items.Take(k_FeaturedItemDisplayCount))
            {
                var view = _viewComponent.FeaturedItems.CreateItem(default);
                var controller = _featuredItemControllerFactory.Create(item, _textureCache);
                controller.ViewComponent = view;
                controller.UpdateImageOrVideo(cancellationTokenSource.Token).Forget();
                _featuredItemControllers.Add(controller);
                // Dismissal removes only that item's view and controller, leaving the rest of the
                // section and the shared token untouched.
                controller.Dismissed += () =>
                {
                    _viewComponent.FeaturedItems.RemoveItem(view);
                    _featuredItemControllers.Remove(controller);
                };
            }
        }

        /// <summary>
        /// LEGO set item controllers are removed from the list without a Dispose call.
        /// </summary>
        private void ClearLEGOSetItems()
        {
            _loadLEGOSetItemsCancellationToken?.Cancel();
            _loadLEGOSetItemsCancellationToken?.Dispose();
            _loadLEGOSetItemsCancellationToken = null;
            
            _viewComponent.LEGOSetItems.ClearItems();
            _LEGOSetItemControllers.Clear();
        }

        /// <summary>
        /// Creates TargetSuggestionCount placeholder views before awaiting, so the row already has
        /// its final width while suggestions load. After the fetch, results are matched to
        /// placeholders by index and any placeholders left over are removed.
        /// </summary>
        private async UniTask RefreshLEGOSetItemsAsync()
        {
            ClearLEGOSetItems();
            _viewComponent.ShowLEGOSetItems = _isOnline;
            
            if (_isOnline == false)
            {
                return;
            }

            _loadLEGOSetItemsCancellationToken = new();
            var cancellationTokenSource = _loadLEGOSetItemsCancellationToken;
            var maxSuggestions = _setSuggestionService.TargetSuggestionCount;
            var views = new ILEGOSetItemViewComponent[maxSuggestions];
            for (var i = 0; i < views.Length; ++i)
            {
                views[i] = _viewComponent.LEGOSetItems.CreateItem(default);
            }
            
            // The source is passed directly here, the same one whose cancellation is checked just
            // below.
            var result = await _setSuggestionService.GetSuggestedLEGOSetsAsync(cancellationTokenSource.Token);

            if (cancellationTokenSource.IsCancellationRequested)
            {
                throw new TaskCanceledException();
            }

            // A null result returns before the loop and the trimming step, so every placeholder
            // stays in the row.
            if (result == null)
            {
                return;
            }

            // Bounded by both counts, so extra suggestions beyond the placeholder count are
            // ignored.
            for (var i = 0; i < result.Count && i < views.Length; ++i)
            {
                var item = result[i];
                var view = views[i];
                var controller = _LEGOSetItemControllerFactory.Create(item, _textureCache);
                controller.ViewComponent = view;
                controller.UpdateInfo(cancellationTokenSource.Token).Forget();
                // Captures this iteration's item, so each view opens the details for its own set.
                controller.OpenDetailsRequested += () => _homeScreenController.GoToLEGOSetDetails(item);
                
                _LEGOSetItemControllers.Add(controller);
            }

            // Trims unused placeholders from the end. For example, with 8 placeholders and 5
            // results, RemoveRange(5, 3) removes the items at indices 5, 6 and 7.
            if (result.Count < maxSuggestions)
            {
                _viewComponent.LEGOSetItems.RemoveRange(result.Count, maxSuggestions - result.Count);
            }
        }
    }
}
