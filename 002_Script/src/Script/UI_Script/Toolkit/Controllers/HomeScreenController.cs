/*
 * Drives the home screen. It wires the view's buttons, the file browser's static open and close
 * events and two bus signals to handlers. It builds six tab controllers that share one local
 * texture cache, and keeps the back and forward buttons in step with tab changes. Navigation state
 * lives in three fields: the last main tab, and the model or set whose details page was just left.
 * Back fills that model or set and forward reopens it, while every tab change clears them. New
 * file, open file, tutorial and quit all end in Close, and the view's Closed event undoes the bus
 * and static subscriptions and empties the cache.
 */
#nullable enable
using System;
using System.Linq;
using System.Threading;
using Cysharp.Threading.Tasks;
using Script.PriviNex.Analytics;
using Script.Preference;
using Script.Services;
using Script.Services.Info;
using Script.Services.LEGOSetImport.Categories;
using Script.Tutorial;
using Script.UI_Script.Toolkit.Controllers.HomeScreen;
using Script.UI_Script.Toolkit.Handlers;
using Script.UI_Script.Toolkit.Views.HomeScreen;
using Studio.Application.RuntimeInfo.DataTypes;
using Studio.Application.Services;
using Studio.Application.Signals;
using Studio.DataModel.BackendData;
using Studio.UI.Components;
using UnityEngine;
using Zenject;

namespace Script.UI_Script.Toolkit.Controllers
{
    /// <summary>
    /// Every tab controller factory receives this instance, so the tabs can call its public
    /// navigation and file-opening methods.
    /// </summary>
    public class HomeScreenController : HomeScreen.IHomeScreenController, HomeScreen.IFileOpener
    {
        private readonly IHomeScreenView _homeScreenView;
        private readonly IModelLoaderService _modelLoaderService;
        private readonly ITutorialManager _tutorialManager;
        private readonly IPriviNexLoginDialogService _loginDialogService;
        private readonly IBffAccessTokenService _tokenService;
        private readonly ILoadedFileService _loadedFileService;
        private readonly IStudioAnalyticsService _analyticsService;
        private readonly IHomeScreenPreferences _homeScreenPreferences;
        /// <summary>
        /// Replaced on every UpdateLoggedInUser call; the previous source is cancelled and disposed
        /// first.
        /// </summary>
        private CancellationTokenSource? _updateLoggedInUserCancellationToken;
        private readonly SignalBus _signalBus;
        private readonly IWebCache<Texture2D> _globalTextureCache;
        /// <summary>
        /// Created per controller from the factory, shared by all six tab controllers and cleared
        /// when the view closes.
        /// </summary>
        private readonly IWebCache<Texture2D> _localTextureCache;

        private readonly IHomeScreenHomeTabController _homeTabController;
        private readonly IHomeScreenGalleryTabController _galleryTabController;
        private readonly IHomeScreenMyStudioAndMyLikesTabController _myStudioAndMyLikesTabController;
        private readonly IHomeScreenModelDetailsTabController _modelDetailsTabController;
        private readonly IHomeScreenLEGOSetDetailsTabController _legoSetDetailsTabController;
        private readonly IHomeScreenLEGOSetsTabController _legoSetsTabController;

        /// <summary>
        /// Holds the most recent of Home, Gallery, MyStudioAndMyLikes or LEGOSets. Detail tabs
        /// never overwrite it, so back returns to the list page the user came from.
        /// </summary>
        private HomeScreenTab _lastMainTab;
        /// <summary>
        /// Forward-navigation targets. The back button sets one after leaving a details tab, and
        /// any tab change clears both. Forward prefers the model when both are present.
        /// </summary>
        private GalleryModel? _lastModelDetailsModel;
        private LEGOSetQueryResultItem? _lastLEGOSetDetailsSet;

        private readonly IAppVersionService _appVersionService;
        private readonly IURLOpener _urlOpener;
        private readonly IExternalLinksService _externalLinksService;

        public const int PageSize = 10;
        public const int PagesPerLoad = 3;

        public HomeScreenController(IHomeScreenView homeScreenView, IModelLoaderService modelLoaderService,
            ITutorialManager tutorialManager, IPriviNexLoginDialogService loginDialogService,
            IBffAccessTokenService tokenService,
            ILoadedFileService loadedFileService, IStudioAnalyticsService analyticsService,
            IAppVersionService appVersionService, IHomeScreenPreferences homeScreenPreferences,
            SignalBus signalBus,
            IWebCache<Texture2D> globalTextureCache,
            IWebCache<Texture2D>.Factory textureCacheFactory,
            IHomeScreenHomeTabController.Factory homeTabControllerFactory,
            IHomeScreenGalleryTabController.Factory galleryTabControllerFactory,
            IHomeScreenMyStudioAndMyLikesTabController.Factory myStudioTabControllerFactory,
            IHomeScreenModelDetailsTabController.Factory modelDetailsTabControllerFactory,
            IHomeScreenLEGOSetDetailsTabController.Factory legoSetDetailsTabControllerFactory,
            IHomeScreenLEGOSetsTabController.Factory legoSetsTabControllerFactory,
            IURLOpener urlOpener, IExternalLinksService externalLinksService)
        {
            _homeScreenView = homeScreenView;
            _modelLoaderService = modelLoaderService;
            _tutorialManager = tutorialManager;
            _loginDialogService = loginDialogService;
            _tokenService = tokenService;
            _loadedFileService = loadedFileService;
            _analyticsService = analyticsService;
            _appVersionService = appVersionService;
            _homeScreenPreferences = homeScreenPreferences;
            _signalBus = signalBus;
            _globalTextureCache = globalTextureCache;
            // A fresh cache for this home screen, so its images can be dropped on close without
            // touching the global cache.
            _localTextureCache = textureCacheFactory.Create();
            _urlOpener = urlOpener;
            _externalLinksService = externalLinksService;

            _homeScreenView.NewButtonPressed += HomeScreenView_NewButtonPressed;
            _homeScreenView.OpenButtonPressed += HomeScreenView_OpenButtonPressed;
            _homeScreenView.HelpButtonPressed += HomeScreenView_HelpButtonPressed;
            _homeScreenView.ForumButtonPressed += HomeScreenView_ForumButtonPressed;
            _homeScreenView.TutorialButtonPressed += HomeScreenView_TutorialButtonPressed;
            _homeScreenView.FeedbackButtonPressed += HomeScreenView_FeedbackButtonPressed;
            _homeScreenView.SignInButtonPressed += HomeScreenView_SignInButtonPressed;
            _homeScreenView.SignOutButtonPressed += HomeScreenView_SignOutButtonPressed;
            _homeScreenView.BackButtonPressed += HomeScreenView_BackButtonPressed;
            _homeScreenView.ForwardButtonPressed += HomeScreenView_ForwardButtonPressed;
            _homeScreenView.CloseButtonPressed += HomeScreenViewCloseButtonPressed;
            _homeScreenView.Closed += HomeScreenView_Closed;
            _homeScreenView.StudioLogoImagePressed += HomeScreenView_StudioLogoImagePressed;

            // Static events must be removed in HomeScreenView_Closed, or the helper keeps calling
            // into this controller after the screen is gone.
            FileBrowserHelper.FileBrowserOpened += HandleFileBrowserOpened;
            FileBrowserHelper.FileBrowserClosed += HandleFileBrowserClosed;

            _signalBus.Subscribe<LoginStateChangedSignal>(OnLoginStateChanged);
            _signalBus.Subscribe<TryingToQuitSignal>(OnTryingToQuit);

            _homeScreenView.IsEarlyAccess = _appVersionService.IsEarlyAccess;
            _homeScreenView.IsFirstLaunch = _homeScreenPreferences.IsFirstLaunch.Value;

            // Runs before any tab controller exists; it reads only the view's current tab and the
            // loaded file.
            UpdateHomeTabBackButton();
            UpdateLoggedInUser();

            // Each tab controller gets this controller, its own sub-view and the shared local
            // cache.
            _homeTabController = homeTabControllerFactory.Create(this, _homeScreenView.HomeTab, _localTextureCache);
            _homeScreenView.TabView.SetListenerForTab(_homeTabController, HomeScreenTab.Home);

            _galleryTabController = galleryTabControllerFactory.Create(this, _homeScreenView.GalleryTab, _localTextureCache);
            _homeScreenView.TabView.SetListenerForTab(_galleryTabController, HomeScreenTab.Gallery);

            _myStudioAndMyLikesTabController = myStudioTabControllerFactory.Create(this, _homeScreenView.MyStudioAndMyLikesTab, _localTextureCache);
            _homeScreenView.TabView.SetListenerForTab(_myStudioAndMyLikesTabController, HomeScreenTab.MyStudioAndMyLikes);
            
            _modelDetailsTabController = modelDetailsTabControllerFactory.Create(this, _homeScreenView.ModelDetailsTab, _localTextureCache);
            _homeScreenView.TabView.SetListenerForTab(_modelDetailsTabController, HomeScreenTab.ModelDetails);
            _legoSetDetailsTabController = legoSetDetailsTabControllerFactory.Create(this, _homeScreenView.LEGOSetDetailsTab, _localTextureCache);
            _homeScreenView.TabView.SetListenerForTab(_legoSetDetailsTabController, HomeScreenTab.LEGOSetDetails);
            _legoSetsTabController = legoSetsTabControllerFactory.Create(this, _homeScreenView.LEGOSetsTab, _localTextureCache);
            _homeScreenView.TabView.SetListenerForTab(_legoSetsTabController, HomeScreenTab.LEGOSets);

            // Seeded before subscribing to ValueChanged, so this initial copy is not written back
            // to the preferences.
            _homeScreenView.DisplayOnStart.Value = _homeScreenPreferences.ShowOnStart.Value;

            _homeScreenView.DisplayOnStart.ValueChanged += HandleHomeScreenViewDisplayOnStartValueChanged;

            // Subscribed after the tab listeners are registered; from here on, each tab switch
            // updates the navigation state and the back button.
            _homeScreenView.TabView.CurrentTabChanged += HandleTabViewCurrentTabChanged;
            _signalBus.Fire<HomeScreenOpenSignal>();

            _signalBus.Fire(new FeatureTagActivatedSignal(StudioFeatureTag.Ldd_Feature_Universal_Home_Screen));
        }

        private void HandleHomeScreenViewDisplayOnStartValueChanged(bool oldValue, bool newValue)
        {
            _homeScreenPreferences.ShowOnStart.Value = newValue;
        }
        
        /// <summary>
        /// Detail tabs take priority: on ModelDetails or LEGOSetDetails, back returns to the last
        /// main tab even when a file is loaded. Elsewhere back closes the screen only if a file is
        /// open, and has no action otherwise.
        /// </summary>
        private void UpdateHomeTabBackButton()
        {
            if (_homeScreenView.TabView.CurrentTab is HomeScreenTab.ModelDetails or HomeScreenTab.LEGOSetDetails)
            {
                _homeScreenView.BackButtonMode = HomeScreenBackButtonMode.LastTab;
            }
            else if (_loadedFileService.LoadedFile != null)
            {
                _homeScreenView.BackButtonMode = HomeScreenBackButtonMode.CloseScreen;
            }
            else
            {
                _homeScreenView.BackButtonMode = HomeScreenBackButtonMode.None;
            }
        }

        private void UpdateLoggedInUser()
        {
            // Cancels and disposes any earlier source before replacing it, so only the newest
            // call's source stays alive.
            _updateLoggedInUserCancellationToken?.Cancel();
            _updateLoggedInUserCancellationToken?.Dispose();
            _updateLoggedInUserCancellationToken = new CancellationTokenSource();

            User? loggedInUser = _tokenService.LoggedInUser;

            // A null user means signed out, and the view's account info is set to null.
            if (loggedInUser == null)
            {
                _homeScreenView.SignedInUser = null;
                return;
            }

            _homeScreenView.SignedInUser = new IHomeScreenView.AccountInfo
            {
                Username = loggedInUser.Username,
                Avatar = loggedInUser.Avatar
            };
        }

        private void Close()
        {
            _homeScreenView.Close();
        }

        /// <summary>
        /// obj can be null; a null or detail tab leaves _lastMainTab unchanged. Forward targets are
        /// cleared on every change, including the switch made by the back button itself, which is
        /// why that handler sets them afterwards.
        /// </summary>
        private void HandleTabViewCurrentTabChanged(HomeScreenTab? obj)
        {
            if (obj is HomeScreenTab.Home or HomeScreenTab.Gallery or HomeScreenTab.MyStudioAndMyLikes or HomeScreenTab.LEGOSets)
            {
                _lastMainTab = obj.Value;
            }
            
            _lastModelDetailsModel = null;
            _lastLEGOSetDetailsSet = null;

            UpdateHomeTabBackButton();
        }

        private void OnLoginStateChanged(LoginStateChangedSignal evt)
        {
            UpdateLoggedInUser();
        }

        private void OnTryingToQuit()
        {
            Close();
        }

        /// <summary>
        /// Announces the close on the bus, then removes the signal subscriptions and static
        /// file-browser handlers and clears the local texture cache.
        /// </summary>
        private void HomeScreenView_Closed()
        {
            _signalBus.Fire<HomeScreenClosedSignal>();
            _signalBus.Unsubscribe<LoginStateChangedSignal>(OnLoginStateChanged);
            _signalBus.Unsubscribe<TryingToQuitSignal>(OnTryingToQuit);
            _localTextureCache.ClearCache();

            FileBrowserHelper.FileBrowserOpened -= HandleFileBrowserOpened;
            FileBrowserHelper.FileBrowserClosed -= HandleFileBrowserClosed;
        }

        private void HomeScreenView_StudioLogoImagePressed()
        {
            if (_externalLinksService.TryGetExternalLink(ExternalLinkKeyEnum.StudioLandingPage, out var studioUrl))
            {
                _urlOpener.OpenURL(studioUrl);
            }
        }

        private void HomeScreenView_SignInButtonPressed()
        {
            _loginDialogService.ShowLogin();
        }

        private void HomeScreenView_SignOutButtonPressed()
        {
            _tokenService.Logout().Forget();
        }

        private void HomeScreenView_NewButtonPressed()
        {
            CreateNewFile().Forget();
        }

        private void HomeScreenView_OpenButtonPressed()
        {
            // Close is passed as a callback instead of being called here; when it runs is up to
            // FileBrowserHelper.
            FileBrowserHelper.Current.OpenModel(Close);
        }

        private void HomeScreenView_HelpButtonPressed()
        {
            if (_externalLinksService.TryGetExternalLink(ExternalLinkKeyEnum.HelpPage, out var studioUrl))
            {
                _urlOpener.OpenURL(studioUrl);
            }
        }

        private void HomeScreenView_ForumButtonPressed()
        {
            if (_externalLinksService.TryGetExternalLink(ExternalLinkKeyEnum.UserForum, out var studioUrl))
            {
                _urlOpener.OpenURL(studioUrl);
            }
        }

        private void HomeScreenView_FeedbackButtonPressed()
        {
            // The feedback link is used only in early-access builds; in other builds the button
            // does nothing.
            if (_appVersionService.IsEarlyAccess &&
                _externalLinksService.TryGetExternalLink(ExternalLinkKeyEnum.Forum_SubmitFeedback_EA, out var feedbackUrl))
            {
                _urlOpener.OpenURL(feedbackUrl);
            }
        }

        private void HomeScreenView_TutorialButtonPressed()
        {
            GoToTutorial();
        }

        private void HomeScreenView_BackButtonPressed()
        {
            // Throws for any mode value outside the three handled ones.
            switch (_homeScreenView.BackButtonMode)
            {
                case HomeScreenBackButtonMode.CloseScreen:
                    Close();
                    break;
                case HomeScreenBackButtonMode.LastTab:
                    // Captures the details item before switching tabs. Example: Gallery, then
                    // model A's details, then back. The tab goes to Gallery, the change handler
                    // clears both fields, and then _lastModelDetailsModel becomes A so forward can
                    // reopen it.
                    LEGOSetQueryResultItem? setQueryResultItem = null;
                    GalleryModel? galleryModel = null;
                    if (_homeScreenView.TabView.CurrentTab == HomeScreenTab.ModelDetails)
                    {
                        galleryModel = _modelDetailsTabController.ModelInfo;
                    }
                    else if (_homeScreenView.TabView.CurrentTab == HomeScreenTab.LEGOSetDetails)
                    {
                        setQueryResultItem = _legoSetDetailsTabController.SetInfo;
                    }

                    GoToLastMainTab();

                    // Assigned only after GoToLastMainTab, because the tab-change handler it
                    // triggers clears both fields.
                    if (galleryModel != null)
                    {
                        _lastModelDetailsModel = galleryModel;
                    }
                    else if (setQueryResultItem.HasValue)
                    {
                        _lastLEGOSetDetailsSet = setQueryResultItem.Value;
                    }

                    break;
                case HomeScreenBackButtonMode.None:
                    // NOOP
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void HomeScreenView_ForwardButtonPressed()
        {
            // With neither target set, forward does nothing. GoToModelDetails switches tabs, which
            // clears the field it just used, so forward works once per back.
            if (_lastModelDetailsModel != null)
            {
                GoToModelDetails(_lastModelDetailsModel);
            }
            else if (_lastLEGOSetDetailsSet is { } setQueryResultItem)
            {
                GoToLEGOSetDetails(setQueryResultItem);
            }
        }

        private void HomeScreenViewCloseButtonPressed()
        {
            // With a file already open, this just closes the screen. With none, an empty model is
            // created first, and CreateNewFile closes the screen when that finishes.
            if (_loadedFileService.LoadedFile != null)
            {
                Close();
            }
            else
            {
                CreateNewFile().Forget();
            }
        }

        /// <summary>
        /// Blocks the home screen while the file browser is open; HandleFileBrowserClosed lifts the
        /// overlay again.
        /// </summary>
        private void HandleFileBrowserOpened()
        {
            _homeScreenView.ShowBlockingOverlay = true;
        }

        private void HandleFileBrowserClosed()
        {
            _homeScreenView.ShowBlockingOverlay = false;
        }

        /// <summary>
        /// Waits for the empty model to be created before closing the screen.
        /// </summary>
        public async UniTask CreateNewFile()
        {
            await _modelLoaderService.newEmptyModel();
            Close();
        }

        public void GoToStaffPicks()
        {
            // Filters are set before the tab switch, so the gallery is already filtered when it
            // appears.
            _galleryTabController.SetFiltersForStaffPicks();
            _homeScreenView.TabView.CurrentTab = HomeScreenTab.Gallery;
        }

        public void GoToGallery()
        {
            _homeScreenView.TabView.CurrentTab = HomeScreenTab.Gallery;
        }

        public void GoToLikedDesignsTab()
        {
            _homeScreenView.TabView.CurrentTab = HomeScreenTab.MyStudioAndMyLikes;
            // Selects the outer tab first, then the MyLikes sub-tab inside that page.
            _homeScreenView.MyStudioAndMyLikesTab.TabView.CurrentTab = HomeScreenMyStudioAndMyLikesTab.MyLikes;
        }

        public void GoToLEGOSetsTab()
        {
            _homeScreenView.TabView.CurrentTab = HomeScreenTab.LEGOSets;
        }

        public void GoToTutorial()
        {
            _tutorialManager.StartTutorial();
            // Starts the tutorial and reports the entry before the home screen closes.
            _analyticsService.ReportFeatureUsage("Tutorial", "enter from home screen");
            Close();
        }

        public void OpenFile(string path, bool setToModified = false, string defaultFilePath = null, bool addToRecentlyOpenedModels = true)
        {
            // openModelByPath is called synchronously, and the screen closes right after it
            // returns.
            _modelLoaderService.openModelByPath(path, setToModified, defaultFilePath, addToRecentlyOpenedModels);
            Close();
        }

        public void GoToModelDetails(GalleryModel model)
        {
            // Switching the tab first fires the change handler, which clears the forward targets;
            // the details load then runs in the background.
            _homeScreenView.TabView.CurrentTab = HomeScreenTab.ModelDetails;
            _modelDetailsTabController.LoadModelDetailsAsync(model, true).Forget();
        }

        public void GoToLEGOSetDetails(LEGOSetQueryResultItem set)
        {
            _homeScreenView.TabView.CurrentTab = HomeScreenTab.LEGOSetDetails;
            _legoSetDetailsTabController.LoadLEGOSetDetailsAsync(set).Forget();
        }

        public void GoToLastMainTab()
        {
            // Returns to whichever main tab was recorded last; detail tabs are never stored there.
            _homeScreenView.TabView.CurrentTab = _lastMainTab;
        }
    }
}
