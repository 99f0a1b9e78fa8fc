/*
 * Builds the home tab and the model details tab through their Zenject factories. Each gets a
 * navigation recorder and a texture cache from HomeScreenTabsTests and is activated as a tab
 * listener. Tests then click buttons and run frames until the data the controllers load appears in
 * the view. Finally they check the view and the navigation calls that were recorded.
 */
using System;
using System.IO;
using System.Linq;
using Cysharp.Threading.Tasks;
using Script.Services;
using Script.UI_Script.Toolkit;
using Script.UI_Script.Toolkit.Controllers.HomeScreen;
using Script.UI_Script.Toolkit.Views.HomeScreen;
using Studio.DataModel.BackendData;
using Studio.DataModel.Preferences.DataTypes;
using Studio.Tests.BFF;
using Studio.UI.Components;
using UnityEngine.UIElements;
using Xunit;
using Zenject;

namespace Studio.Tests.HomeScreen
{
    /// <summary>
    /// The home tab and the model details tab, made through their factories from the container the
    /// start builds.
    /// </summary>
    public class HomeScreenHomeAndDetailsTabsTests
    {
        /// <summary>
        /// Runs frames until the condition holds, polling it through UniTask.WaitUntil.
        /// </summary>
        private static void WaitFor(Func<bool> condition)
        {
            HostScene.RunFramesUntilDone(UniTask.WaitUntil(condition));
        }

        /// <summary>
        /// The view is made from the HomeScreen_HomeTab element, then the controller from the
        /// navigation recorder, that view and a texture cache. The controller is cast to
        /// ITabListener so tests can call Activate. Calling this twice on one container gives a
        /// second tab that reads the same preferences.
        /// </summary>
        internal static (HomeScreenHomeTabViewComponent, ITabListener, HomeScreenTabsTests.Navigation) HomeTab(DiContainer container)
        {
            var navigation = new HomeScreenTabsTests.Navigation();
            var view = container.Resolve<HomeScreenHomeTabViewComponent.Factory>().Create(HomeScreenTabsTests.TabElement("HomeScreen_HomeTab"));
            var controller = (ITabListener)container.Resolve<IHomeScreenHomeTabController.Factory>()
                .Create(navigation, view, HomeScreenTabsTests.TextureCache(container));
            return (view, controller, navigation);
        }

        [Fact]
        public void TheHomeTabShowsRecentFilesStaffPicksLikesFeaturedItemsAndSuggestedSets()
        {
            using var backend = BackendStandIn.Start();
            var container = HomeScreenTabsTests.Scene();
            BffAccessTokenServiceTests.SignIn(container, "testbuilder");
            // A uniquely named temporary .ldr with two part lines, 3001.dat and 3003.dat, is added
            // to the recently opened list. Its recent file item is therefore expected to count 2
            // parts.
            var recentFile = Path.Combine(Path.GetTempPath(), "studio-tests", Guid.NewGuid().ToString("N") + ".ldr");
            File.WriteAllText(recentFile, "0 Recent\n1 4 0 0 0 1 0 0 0 1 0 0 0 1 3001.dat\n1 1 0 -24 0 1 0 0 0 1 0 0 0 1 3003.dat\n");
            container.Resolve<global::Preferences>().RecentlyOpenedModels.RecentlyOpenedModelPathList.Add(recentFile);
            var (view, controller, navigation) = HomeTab(container);

            controller.Activate();
            // Waits until every section has loaded: staff picks and likes shown, each set item
            // named, the recent file's parts counted and every featured thumbnail present.
            WaitFor(() => view.ShowStaffPicks && view.ShowLikedItems && view.LEGOSetItems.Items.All(i => i.Data.Name != null)
                && view.RecentFileItems.Items[0].Data.PartCount > 0 && view.FeaturedItems.Items.All(i => i.Data.Thumbnail != null));
            // The tour is a video: it plays into a render texture of its size.
            var tour = (UnityEngine.RenderTexture)view.FeaturedItems.Items.Single(i => i.Data.Name == "A short tour").Data.Thumbnail;
            // More staff picks and the recent file's image each make one navigation call, giving
            // the two calls checked at the end.
            UI.DialogTests.Click(view.MoreStaffPicksButton);
            UI.DialogTests.Click(view.RecentFileItems.Items[0].ImageButton);
            var opened = new System.Collections.Generic.List<string>();
            // URLs are caught in a list while the survey is clicked. The handler is reset in
            // finally so later code does not record into it.
            UnityEngine.Application.OpenURLHandler = opened.Add;
            try
            {
                // The survey is shown once: following it dismisses it.
                UI.DialogTests.Click(view.FeaturedItems.Items.Single(i => i.Data.Name == "Tell us what you think").ImageButton);
            }
            finally
            {
                UnityEngine.Application.OpenURLHandler = null;
            }

            Assert.Equal(4, view.StaffPickItems.Count);
            Assert.Equal(3, view.LikedItems.Count);
            // After the survey is followed, only the two other featured items remain.
            Assert.Equal(new[] { "New in Studio", "A short tour" }, view.FeaturedItems.Items.Select(i => i.Data.Name));
            Assert.Single(opened, url => url.EndsWith("/survey"));
            // The tour's render texture is 16 by 9.
            Assert.Equal((16, 9), (tour.width, tour.height));
            Assert.Equal(6, view.LEGOSetItems.Count);
            Assert.Equal(2, view.RecentFileItems.Items[0].Data.PartCount);
            Assert.Equal(new[] { "staff picks", "open " + recentFile }, navigation.Calls);
        }

        [Fact]
        public void TheTutorialBannerLaunchesTheTutorialAndOnceDismissedStaysHidden()
        {
            var container = HomeScreenTabsTests.Scene();
            var (view, controller, navigation) = HomeTab(container);
            var banner = (TutorialBannerViewComponent)view.TutorialBannerViewComponent;
            controller.Activate();

            // Launching the tutorial records one navigation call, and dismissing stores ShowBanner
            // as false.
            UI.DialogTests.Click(banner.LaunchTutorialButton);
            UI.DialogTests.Click(banner.DismissButton);
            // A second home tab built from the same container reads the stored preference and
            // hides its banner.
            var (again, againController, _) = HomeTab(container);
            againController.Activate();

            Assert.Equal(new[] { "tutorial" }, navigation.Calls);
            Assert.False(container.Resolve<Script.Preference.ITutorialBannerPreferences>().ShowBanner.Value);
            Assert.Equal(DisplayStyle.None, ((TutorialBannerViewComponent)again.TutorialBannerViewComponent).RootElement.style.display.value);
        }

        [Fact]
        public void SignedOutTheHomeTabHidesLikesAndSuggestsNoIncompleteSets()
        {
            using var backend = BackendStandIn.Start();
            var container = HomeScreenTabsTests.Scene();
            var (view, controller, _) = HomeTab(container);

            controller.Activate();
            // Signed out, the wait ends when staff picks show and the set list is empty. The set
            // section itself stays shown with no items.
            WaitFor(() => view.ShowStaffPicks && view.LEGOSetItems.Count == 0);

            Assert.False(view.ShowLikedItems);
            Assert.Equal(0, view.LikedItems.Count);
            Assert.True(view.ShowLEGOSetItems);
        }

        [Fact]
        public void ModelDetailsShowTheModelItsImagesAndDescription()
        {
            using var backend = BackendStandIn.Start();
            var container = HomeScreenTabsTests.Scene();
            var model = GalleryServicesTests.Run(container.Resolve<IGalleryModelService>().GetStaffPickedModelsAsync(1, 10)).Items
                .Single(m => m.ModelId == 105);
            var view = container.Resolve<HomeScreenModelDetailsTabViewComponent.Factory>().Create(HomeScreenTabsTests.TabElement("HomeScreen_ModelDetailsTab"));
            var controller = container.Resolve<IHomeScreenModelDetailsTabController.Factory>()
                .Create(new HomeScreenTabsTests.Navigation(), view, HomeScreenTabsTests.TextureCache(container));
            ((ITabListener)controller).Activate();

            // The details load for model 105, then frames run until every slide has a texture.
            HostScene.RunFramesUntilDone(controller.LoadModelDetailsAsync(model, true));
            WaitFor(() => view.ModelImageSlideShow.Slides.All(s => s.Texture != null));

            Assert.Equal("Green Dragon", view.ModelNameLabel.text);
            Assert.Equal(2, view.ModelImageSlideShow.Slides.Length);
            // Two slides are expected with the first one current, and the model has 64 parts.
            Assert.Equal(0, view.ModelImageSlideShow.CurrentSlide.Value);
            Assert.Equal(64, view.Data.PartCount);
            // The description's link is expected as a link tag inside some label's text.
            Assert.Contains(view.DescriptionParent.Query<Label>().ToList(), l => l.text.Contains("<link=\"https://www.maker.example/help\">"));
        }

        [Fact]
        public void ImportDownloadsTheModelOnceAndOpensIt()
        {
            using var backend = BackendStandIn.Start();
            var container = HomeScreenTabsTests.Scene();
            BffAccessTokenServiceTests.SignIn(container, "testbuilder");
            var model = GalleryServicesTests.Run(container.Resolve<IGalleryModelService>().GetStaffPickedModelsAsync(1, 10)).Items
                .Single(m => m.ModelId == 105);
            var navigation = new HomeScreenTabsTests.Navigation();
            var view = container.Resolve<HomeScreenModelDetailsTabViewComponent.Factory>().Create(HomeScreenTabsTests.TabElement("HomeScreen_ModelDetailsTab"));
            var controller = container.Resolve<IHomeScreenModelDetailsTabController.Factory>()
                .Create(navigation, view, HomeScreenTabsTests.TextureCache(container));
            HostScene.RunFramesUntilDone(controller.LoadModelDetailsAsync(model, true));

            // The first import downloads the model and asks navigation to open the file. The path
            // is taken from that call by cutting the 'open ' prefix.
            UI.DialogTests.Click(view.ImportButton);
            WaitFor(() => navigation.Calls.Count == 1);
            var path = navigation.Calls[0].Substring("open ".Length);
            // A second import asks to open the same path. This is checked along with the file
            // existing under the name 105.io.
            UI.DialogTests.Click(view.ImportButton);
            WaitFor(() => navigation.Calls.Count == 2);

            Assert.True(File.Exists(path));
            Assert.Equal("105.io", Path.GetFileName(path));
            Assert.Equal(navigation.Calls[0], navigation.Calls[1]);
        }

        [Fact]
        public void LikingAModelFromItsDetailsCountsTheLikeAndAnUnlikeShowsAtOnce()
        {
            using var backend = BackendStandIn.Start();
            var container = HomeScreenTabsTests.Scene();
            BffAccessTokenServiceTests.SignIn(container, "testbuilder");
            var gallery = container.Resolve<IGalleryModelService>();
            var model = GalleryServicesTests.Run(gallery.GetStaffPickedModelsAsync(1, 10)).Items.Single(m => m.ModelId == 101);
            var view = container.Resolve<HomeScreenModelDetailsTabViewComponent.Factory>().Create(HomeScreenTabsTests.TabElement("HomeScreen_ModelDetailsTab"));
            var controller = container.Resolve<IHomeScreenModelDetailsTabController.Factory>()
                .Create(new HomeScreenTabsTests.Navigation(), view, HomeScreenTabsTests.TextureCache(container));
            HostScene.RunFramesUntilDone(controller.LoadModelDetailsAsync(model, true));
            ((ITabListener)controller).Activate();
            // The like count before any click, used to check both the like and the unlike.
            var likes = model.LikeCount;

            UI.DialogTests.Click(view.LikeButton);
            // After the like, the view shows one more like and the service reports model 101 as
            // liked.
            WaitFor(() => view.Data.LikeCount == likes + 1);

            Assert.True(view.Data.IsLikedByMe);
            Assert.Equal(new[] { true }, GalleryServicesTests.Run(gallery.AreLikedAsync(new System.Collections.Generic.List<int> { 101 })));

            UI.DialogTests.Click(view.LikeButton);
            // The unlike shows before the server answers.
            var shownAtOnce = view.Data.IsLikedByMe;
            // The wait lasts until the server's answer brings the count back to where it started,
            // after which the service reports 101 as not liked.
            WaitFor(() => view.Data.LikeCount == likes);

            Assert.False(shownAtOnce);
            Assert.Equal(new[] { false }, GalleryServicesTests.Run(gallery.AreLikedAsync(new System.Collections.Generic.List<int> { 101 })));
        }
    }
}
