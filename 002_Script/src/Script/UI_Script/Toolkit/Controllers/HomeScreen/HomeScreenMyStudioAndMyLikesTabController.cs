/*
 * Hosts the My Studio and My Likes sub-tabs inside one view. It creates both child controllers
 * against that same parent view, registers them with the view's tab switcher, and keeps the view's
 * logged-in flag up to date. Deactivate remembers the selected sub-tab and then clears the
 * switcher. Activate restores that selection only when no tab is currently selected, so coming
 * back reopens the last sub-tab.
 */
using Cysharp.Threading.Tasks;
using Script.Services;
using Studio.Application.Services;
using Studio.Application.Signals;
using Script.UI_Script.Toolkit.Views.HomeScreen;
using Studio.UI.Components;
using UnityEngine;
using Zenject;

namespace Script.UI_Script.Toolkit.Controllers.HomeScreen
{
    public class HomeScreenMyStudioAndMyLikesTabController : IHomeScreenMyStudioAndMyLikesTabController
    {
        private readonly IBffAccessTokenService _tokenService;
        private readonly IPriviNexLoginDialogService _loginDialogService;
        private readonly IHomeScreenMyStudioTabController _myStudioTabController;
        private readonly IHomeScreenMyLikesTabController _myLikesTabController;
        private readonly SignalBus _signalBus;
        private readonly IHomeScreenController _homeScreenController;
        private readonly IHomeScreenMyStudioAndMyLikesTabViewComponent _viewComponent;
        /// <summary>
        /// Holds the sub-tab that was selected at the last Deactivate. It is null until Deactivate
        /// has run once.
        /// </summary>
        private HomeScreenMyStudioAndMyLikesTab? _savedTab;

        public HomeScreenMyStudioAndMyLikesTabController(
            IBffAccessTokenService tokenService,
            IPriviNexLoginDialogService loginDialogService, 
            IHomeScreenMyStudioTabController.Factory myStudioTabControllerFactory,
            IHomeScreenMyLikesTabController.Factory myLikesTabControllerFactory,
            SignalBus signalBus,
            IHomeScreenController homeScreenController,
            IHomeScreenMyStudioAndMyLikesTabViewComponent viewComponent,
            IWebCache<Texture2D> textureCache)
        {
            _tokenService = tokenService;
            _loginDialogService = loginDialogService;
            _homeScreenController = homeScreenController;

            _viewComponent = viewComponent;
            _signalBus = signalBus;
            // Both children receive the same viewComponent as their parent view, and that is how
            // they share its selectors, its loading flag and its total count.
            _myStudioTabController = myStudioTabControllerFactory.Create(
                homeScreenController,
                viewComponent,
                viewComponent.MyStudioTab,
                textureCache);
            _myLikesTabController = myLikesTabControllerFactory.Create(
                homeScreenController,
                viewComponent,
                viewComponent.MyLikesTab,
                textureCache);

            // CurrentTab starts as null, so no sub-tab is selected until Activate chooses one.
            _viewComponent.TabView.CurrentTab = null;
            _viewComponent.TabView.SetListenerForTab(_myStudioTabController, HomeScreenMyStudioAndMyLikesTab.MyStudio);
            _viewComponent.TabView.SetListenerForTab(_myLikesTabController, HomeScreenMyStudioAndMyLikesTab.MyLikes);

            // Attached once here rather than in Activate, so Deactivate does not detach it.
            viewComponent.LoginButtonPressed += HandleViewComponentLoginButtonPressed;
        }

        public void Activate()
        {
            _viewComponent.IsLoggedIn = _tokenService.IsLoggedIn;
            // CurrentTab is filled only when it is null. On the first activation _savedTab is
            // null, so GetValueOrDefault gives the enum's default value.
            _viewComponent.TabView.CurrentTab ??= _savedTab.GetValueOrDefault();
            _signalBus.Subscribe<LoginStateChangedSignal>(HandleLoginStateChanged);
        }
        
        public void Deactivate()
        {
            // The tab has to be saved before CurrentTab is cleared below; otherwise null would be
            // saved and the selection lost. The shared loading flag is also reset so it does not
            // stay set after leaving.
            _savedTab = _viewComponent.TabView.CurrentTab;

            _viewComponent.IsLoadingModels = false;
            _viewComponent.TabView.CurrentTab = null;
            _signalBus.Unsubscribe<LoginStateChangedSignal>(HandleLoginStateChanged);
        }

        private void HandleLoginStateChanged(LoginStateChangedSignal evt)
        {
            _viewComponent.IsLoggedIn = _tokenService.IsLoggedIn;
        }
        
        private void HandleViewComponentLoginButtonPressed()
        {
            _loginDialogService.ShowLogin();
        }
    }
}
