/*
 * Drives each home screen tab through its view factory and controller factory, both resolved from
 * the container that HostScene.LoadFirstScene builds. Each test activates the controller, runs
 * frames until the view reports a count, and then checks the view's lists, counts and display
 * styles. Navigation records every request a tab makes as a string, so a tile click or a
 * no-results action can be checked afterwards. GalleryTab, MyStudioTab and SetsTab all follow one
 * pattern: clone the layout, take the named tab element, and pass that view with a new texture
 * cache to the controller factory. Sign-in and tab choice happen before Activate wherever the
 * first query depends on them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Script.Services;
using Script.UI_Script.Toolkit;
using Studio.DataModel.Preferences.DataTypes;
using Script.Services.LEGOSetImport.Categories;
using Script.UI_Script.Toolkit.Controllers.HomeScreen;
using Script.UI_Script.Toolkit.Views;
using Script.UI_Script.Toolkit.Views.HomeScreen;
using Studio.DataModel.BackendData;
using Studio.Tests.BFF;
using Studio.UI.Components;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;
using Zenject;

namespace Studio.Tests.HomeScreen
{
    /// <summary>
    /// The home screen's tabs, each made through its factories from the container the start builds,
    /// on its part of the home screen's layout, against the stand-in backend.
    /// </summary>
    public class HomeScreenTabsTests
    {
        /// <summary>
        /// Records where a tab asks the home screen to go.
        /// </summary>
        internal class Navigation : IHomeScreenController
        {
            /// <summary>
            /// Entries keep the order of the requests. Each one is a verb, sometimes followed by a
            /// path, model name or set number, so assertions can match an entry by its prefix or
            /// compare the whole list.
            /// </summary>
            public readonly List<string> Calls = new List<string>();

            public void OpenFile(string path, bool setToModified = false, string defaultFilePath = null, bool addToRecentlyOpenedModels = true) => Calls.Add("open " + path);
            public void GoToTutorial() => Calls.Add("tutorial");
            public void GoToModelDetails(GalleryModel model) => Calls.Add("details " + model.ModelName);
            public void GoToLEGOSetDetails(LEGOSetQueryResultItem set) => Calls.Add("set " + set.SetNumber);
            public void GoToLastMainTab() => Calls.Add("last tab");
            /// <summary>
            /// Records the call and returns an already completed task, so a caller that awaits it
            /// carries on in the same frame.
            /// </summary>
            public UniTask CreateNewFile()
            {
                Calls.Add("new file");
                return UniTask.CompletedTask;
            }
            public void GoToStaffPicks() => Calls.Add("staff picks");
            public void GoToGallery() => Calls.Add("gallery");
            public void GoToLikedDesignsTab() => Calls.Add("likes");
            public void GoToLEGOSetsTab() => Calls.Add("sets");
        }

        internal static DiContainer Scene()
        {
            var container = HostScene.LoadFirstScene(out _);
            return container;
        }

        /// <summary>
        /// Clones the whole HomeScreenView tree on every call, so each tab works on its own copy,
        /// and returns the first descendant with the given name. Q gives null when no element has
        /// that name.
        /// </summary>
        internal static VisualElement TabElement(string name)
        {
            return Resources.Load<VisualTreeAsset>("Views/HomeScreenView").CloneTree().Q(name);
        }

        internal static IWebCache<Texture2D> TextureCache(DiContainer container)
        {
            // Each tab gets a new cache from the container's factory rather than one shared
            // between tabs.
            return container.Resolve<IWebCache<Texture2D>.Factory>().Create();
        }

        private static void WaitFor(Func<bool> condition)
        {
            // Turns the condition into a UniTask.WaitUntil task and hands it to
            // HostScene.RunFramesUntilDone. Frames keep running, and the tab's asynchronous loads
            // keep moving, until the condition holds.
            HostScene.RunFramesUntilDone(UniTask.WaitUntil(condition));
        }

        private static (HomeScreenGalleryTabViewComponent, ITabListener, Navigation) GalleryTab(DiContainer container)
        {
            var navigation = new Navigation();
            var view = container.Resolve<HomeScreenGalleryTabViewComponent.Factory>().Create(TabElement("HomeScreen_GalleryTab"));
            // The factory returns the controller, which is cast to ITabListener to reach Activate.
            // It is built with the recorder, the view and the cache.
            var controller = (ITabListener)container.Resolve<Script.UI_Script.Toolkit.Controllers.HomeScreen.IHomeScreenGalleryTabController.Factory>()
                .Create(navigation, view, TextureCache(container));
            return (view, controller, navigation);
        }

        [Fact]
        public void TheGalleryTabListsItsCategoryAndATileOpensTheDetails()
        {
            using var backend = BackendStandIn.Start();
            var container = Scene();
            var (view, controller, navigation) = GalleryTab(container);

            controller.Activate();
            // TotalModelCount has no value until a query's result has landed, so this wait covers
            // the categories and the first page.
            WaitFor(() => view.TotalModelCount.HasValue);
            // The tiles are queried once, after the count is set, so the list is fixed at that
            // moment and must already hold every tile.
            var tiles = view.RootElement.Q<ScrollView>("GalleryScrollView").Query<Button>("ImageButton").ToList();
            // The click waits until every tile's thumbnail has resolved to a texture, so the tiles
            // are fully loaded when it happens.
            WaitFor(() => tiles.All(t => t.Q("ThumbnailImage").resolvedStyle.backgroundImage.texture != null));
            UI.DialogTests.Click(tiles[0]);

            // These numbers come from the backend's data: 11 category buttons, one activity, and
            // 13 models, each of them with its own tile.
            Assert.Equal(11, view.CategoryRadioButtons.Count);
            Assert.Equal(new[] { "Winter Challenge" }, view.GalleryActivities);
            Assert.Equal(13, view.TotalModelCount);
            Assert.Equal(13, view.GalleryItems.ItemCount);
            Assert.Equal(13, tiles.Count);
            // One click on the first tile must produce exactly one details request.
            Assert.Single(navigation.Calls, c => c.StartsWith("details "));
        }

        [Fact]
        public void ASearchWithoutResultsShowsTheNoResultsDisplayAndLoadMoreAsksNoMore()
        {
            using var backend = BackendStandIn.Start();
            var container = Scene();
            var (view, controller, _) = GalleryTab(container);
            controller.Activate();
            WaitFor(() => view.TotalModelCount.HasValue);

            // Changing the search text starts a new query. The wait and the five frames below give
            // that query and the load-more click time to settle.
            view.SearchText.Value = "no such model";
            WaitFor(() => view.TotalModelCount.HasValue);
            UI.DialogTests.Click(view.LoadMoreResultsButton);
            // A fixed number of frames runs here instead of WaitFor, because the expected outcome
            // is that nothing starts, and there is no condition to wait for.
            for (var i = 0; i < 5; i++)
            {
                PlayerLoopStandIn.RunFrame();
            }

            Assert.Equal(0, view.TotalModelCount);
            Assert.Equal(0, view.GalleryItems.ItemCount);
            // With zero results, the load-more click must not leave a load running.
            Assert.False(view.IsLoadingModels);
            Assert.Equal(DisplayStyle.Flex, view.NoResultsDisplay.style.display.value);
        }

        [Fact]
        public void ASearchTypedBeforeTheCategoriesLoadIsTheFirstQuery()
        {
            using var backend = BackendStandIn.Start();
            var container = Scene();
            var (view, controller, _) = GalleryTab(container);

            controller.Activate();
            // The search is typed right after Activate, before the categories arrive, so the first
            // count that lands must already be filtered: one match out of the 13 models.
            view.SearchText.Value = "Red";
            WaitFor(() => view.TotalModelCount.HasValue);
            var tiles = view.RootElement.Q<ScrollView>("GalleryScrollView").Query<Label>("NameLabel").ToList();

            Assert.Equal(1, view.TotalModelCount);
            Assert.Equal(new[] { "Red Racer" }, tiles.Select(l => l.text));
        }

        private static (HomeScreenMyStudioAndMyLikesTabViewComponent, ITabListener, Navigation) MyStudioTab(DiContainer container)
        {
            var navigation = new Navigation();
            var view = container.Resolve<HomeScreenMyStudioAndMyLikesTabViewComponent.Factory>().Create(TabElement("HomeScreen_MyStudioAndMyLikesTab"));
            var controller = (ITabListener)container.Resolve<IHomeScreenMyStudioAndMyLikesTabController.Factory>()
                .Create(navigation, view, TextureCache(container));
            return (view, controller, navigation);
        }

        [Fact]
        public void MyStudioListsTheSignedInUsersModelsAndMyLikesTheirLikes()
        {
            using var backend = BackendStandIn.Start();
            var container = Scene();
            // Sign-in comes before the tab is built, so the controller sees a signed-in user when
            // it activates.
            BffAccessTokenServiceTests.SignIn(container, "testbuilder");
            var (view, controller, _) = MyStudioTab(container);

            controller.Activate();
            WaitFor(() => view.TotalModelCount.HasValue);
            // Read before switching tabs, because both sub-tabs report through the same
            // TotalModelCount.
            var myModels = view.MyStudioTab.MyStudioItems.ItemCount;
            // Switching CurrentTab to MyLikes starts the likes query, and the next wait covers its
            // result.
            view.TabView.CurrentTab = HomeScreenMyStudioAndMyLikesTab.MyLikes;
            WaitFor(() => view.TotalModelCount.HasValue);

            Assert.True(view.IsLoggedIn);
            // Six of the user's own models and three liked ones.
            Assert.Equal(6, myModels);
            Assert.Equal(3, view.MyLikesTab.GalleryItems.ItemCount);
            Assert.Equal(DisplayStyle.None, view.NotLoggedInDisplay.style.display.value);
        }

        [Fact]
        public void SignedOutMyStudioAsksToSignInAndListsNothing()
        {
            using var backend = BackendStandIn.Start();
            var container = Scene();
            var (view, controller, _) = MyStudioTab(container);

            controller.Activate();
            // A signed-out tab never sets a count, so the wait is on the sign-in prompt becoming
            // visible.
            WaitFor(() => view.NotLoggedInDisplay.style.display.value == DisplayStyle.Flex);

            Assert.False(view.IsLoggedIn);
            Assert.Equal(0, view.MyStudioTab.MyStudioItems.ItemCount);
        }

        [Fact]
        public void WithoutLikesTheNoResultsActionGoesToTheGallery()
        {
            using var backend = BackendStandIn.Start();
            var container = Scene();
            BffAccessTokenServiceTests.SignIn(container, "testbuilder");
            var gallery = container.Resolve<IGalleryModelService>();
            // Unliking these three ids leaves the signed-in user with no likes. Each update is run
            // to completion before the next one starts.
            foreach (var id in new[] { 102, 105, 109 })
            {
                HostScene.RunFramesUntilDone(gallery.UpdateLikeAsync(id, false));
            }
            var (view, controller, navigation) = MyStudioTab(container);
            // The tab is set to MyLikes before Activate, so the first query the controller makes
            // is the likes query.
            view.TabView.CurrentTab = HomeScreenMyStudioAndMyLikesTab.MyLikes;
            controller.Activate();
            WaitFor(() => view.TotalModelCount.HasValue);

            UI.DialogTests.Click(view.NoResultsActionButton);

            Assert.Equal(0, view.TotalModelCount);
            // The whole list is compared, so the action must make the gallery request and nothing
            // else.
            Assert.Equal(new[] { "gallery" }, navigation.Calls);
        }

        [Fact]
        public void TheHomeScreenViewSwitchesTabsAndShowsTheSignedInUser()
        {
            // No backend is started: only the view is exercised, with no controller.
            var container = Scene();
            // Cast to the concrete view to reach its buttons, labels and toggle.
            var view = (HomeScreenView)container.Resolve<IHomeScreenView.Factory>().Create();
            var changes = new List<HomeScreenTab?>();
            // Appends every CurrentTab change, so the list shows both the order and the number of
            // switches.
            view.TabView.CurrentTabChanged += changes.Add;

            UI.DialogTests.Click(view.GalleryTabButton);
            UI.DialogTests.Click(view.LEGOSetsTabButton);
            // A signed-in user fills the username label, hides the sign-in button and shows the
            // welcome label.
            view.SignedInUser = new IHomeScreenView.AccountInfo { Username = "TestBuilder" };
            view.BackButtonMode = HomeScreenBackButtonMode.None;
            // The toggle's state before the click is not fixed here, so the assertion only
            // requires DisplayOnStart to follow whatever value the toggle ends with.
            UI.DialogTests.Click(view.DisplayOnStartToggle);

            Assert.Equal(new HomeScreenTab?[] { HomeScreenTab.Gallery, HomeScreenTab.LEGOSets }, changes);
            Assert.Equal("TestBuilder", view.UsernameLabel.text);
            Assert.Equal(DisplayStyle.None, view.SignInButton.style.display.value);
            Assert.Equal(DisplayStyle.Flex, view.WelcomeLabel.style.display.value);
            Assert.Equal(DisplayStyle.None, view.BackButton.style.display.value);
            Assert.Equal(view.DisplayOnStartToggle.value, view.DisplayOnStart.Value);
        }

        private static (HomeScreenLEGOSetsTabViewComponent, ITabListener, Navigation) SetsTab(DiContainer container)
        {
            var navigation = new Navigation();
            var view = container.Resolve<HomeScreenLEGOSetsTabViewComponent.Factory>().Create(TabElement("HomeScreen_LEGOSetsTab"));
            var controller = (ITabListener)container.Resolve<IHomeScreenLEGOSetsTabController.Factory>()
                .Create(navigation, view, TextureCache(container));
            return (view, controller, navigation);
        }

        [Fact]
        public void TheSetsTabListsAllSetsWithTheThemesInItsDropdownAndATileOpensTheSet()
        {
            using var backend = BackendStandIn.Start();
            var container = Scene();
            var (view, controller, navigation) = SetsTab(container);

            controller.Activate();
            WaitFor(() => view.TotalResultCount.HasValue);
            UI.DialogTests.Click(view.LEGOSetsScrollView.Query<Button>("ImageButton").First());

            // The four main categories come in a fixed order. The theme list comes back in the
            // alphabetical order shown.
            Assert.Equal(new[] { "All sets", "Popular sets", "Wanted List", "My Collection" }, view.MainCategories);
            Assert.Equal(new[] { "Castle", "Creator", "Pirates", "Space", "Technic", "Town", "Trains" }, view.ExtraCategories);
            Assert.Equal(30, view.TotalResultCount);
            Assert.Equal(30, view.LEGOSetItems.ItemCount);
            // A click on the first set tile must make exactly one set request.
            Assert.Single(navigation.Calls, c => c.StartsWith("set "));
        }

        [Fact]
        public void ASignInChangeBeforeTheSetCategoriesLoadLeavesTheFirstQuery()
        {
            using var backend = BackendStandIn.Start();
            var container = Scene();
            var (view, controller, _) = SetsTab(container);

            controller.Activate();
            // The sign-in change fires before the set categories load. The full 30 results must
            // still arrive, so the signal must not drop or replace the first query.
            container.Resolve<SignalBus>().Fire(new Studio.Application.Signals.LoginStateChangedSignal());
            WaitFor(() => view.TotalResultCount.HasValue);

            Assert.Equal(30, view.TotalResultCount);
            Assert.Equal(30, view.LEGOSetItems.ItemCount);
        }
    }
}
