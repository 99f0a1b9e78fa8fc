using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Script.Preference;
using Script.Services;
using Script.Services.LEGOSetImport.Categories;
using Script.Tutorial;
using Script.UI_Script.Toolkit.Controllers.HomeScreen;
using Script.UI_Script.Toolkit.Views.HomeScreen;
using Studio.DataModel.BackendData;
using Studio.Tests.BFF;
using Studio.UI.Services;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;
using Zenject;

namespace Studio.Tests.HomeScreen
{
    /// <summary>
    /// The home screen's shell through IHomeScreenController.Factory, in the first scene. Three of the
    /// classes it needs are not there (the tutorial, not built yet; the model loader, which the
    /// build-mode scene binds; the set details tab, which waits for the set import), so the test binds
    /// ones that record.
    /// </summary>
    public class HomeScreenShellTests
    {
        private class Recorder : ITutorialManager, IModelLoaderService, IHomeScreenLEGOSetDetailsTabController
        {
            public readonly List<string> Calls = new List<string>();

            public void StartTutorial() => Calls.Add("tutorial");
            public void openModelByPath(string path, bool setToModified = false, string defaultFilePath = null, bool addToRecentlyOpenedModels = true, bool async = false) => Calls.Add("open " + path);
            public void openModelByLDrawFile(LDrawFile ldrawFile) => Calls.Add("open file");
            public UniTask newEmptyModel()
            {
                Calls.Add("new");
                return UniTask.CompletedTask;
            }
            public LEGOSetQueryResultItem SetInfo => default;
            public UniTask LoadLEGOSetDetailsAsync(LEGOSetQueryResultItem setInfo) => UniTask.CompletedTask;
            public void Activate() { }
            public void Deactivate() { }
        }

        private static (VisualElement, Recorder, IHomeScreenController) OpenHomeScreen(DiContainer container)
        {
            var recorder = new Recorder();
            // The build-mode scene declares the quit signal, which the home screen hears.
            container.DeclareSignal<Studio.Application.Signals.TryingToQuitSignal>();
            container.Bind<ITutorialManager>().FromInstance(recorder).AsSingle();
            container.Bind<IModelLoaderService>().FromInstance(recorder).AsSingle();
            container.BindFactory<IHomeScreenController, IHomeScreenLEGOSetDetailsTabViewComponent, IWebCache<Texture2D>, IHomeScreenLEGOSetDetailsTabController, IHomeScreenLEGOSetDetailsTabController.Factory>()
                .FromMethod((c, controller, view, cache) => recorder);
            var homeScreen = container.Resolve<IHomeScreenController.Factory>().Create();
            return (container.Resolve<IViewRootFactory>().Panel.Q("HomeScreenView"), recorder, homeScreen);
        }

        private static bool IsShown(VisualElement root, string tab) => !root.Q(tab).ClassListContains(HomeScreenView.InactiveTabClass);

        [Fact]
        public void TabsSwitchDetailsGoBackToTheLastMainTabAndShowOnStartIsStored()
        {
            using var backend = BackendStandIn.Start();
            var container = HomeScreenTabsTests.Scene();
            var (root, _, homeScreen) = OpenHomeScreen(container);
            var model = GalleryServicesTests.Run(container.Resolve<IGalleryModelService>().GetStaffPickedModelsAsync(1, 10)).Items[0];
            var showOnStart = container.Resolve<IHomeScreenPreferences>().ShowOnStart.Value;

            UI.DialogTests.Click(root.Q<Button>("GalleryTabButton"));
            var galleryShown = IsShown(root, "HomeScreen_GalleryTab");
            homeScreen.GoToModelDetails(model);
            var detailsShown = IsShown(root, "HomeScreen_ModelDetailsTab");
            var backText = root.Q<Label>("BackButtonLabel").text;
            UI.DialogTests.Click(root.Q<Button>("BackButton"));
            UI.DialogTests.Click(root.Q<Toggle>("DisplayOnStartToggle"));

            Assert.True(galleryShown);
            Assert.True(detailsShown);
            Assert.Equal(HomeScreenView.BackButtonTextLastTab, backText);
            Assert.True(IsShown(root, "HomeScreen_GalleryTab"));
            Assert.False(IsShown(root, "HomeScreen_ModelDetailsTab"));
            Assert.Equal(!showOnStart, container.Resolve<IHomeScreenPreferences>().ShowOnStart.Value);
        }

        [Fact]
        public void WithNoFileOpenTheWelcomeShowsAndNewStartsAFileAndCloses()
        {
            using var backend = BackendStandIn.Start();
            var container = HomeScreenTabsTests.Scene();
            var (root, recorder, _) = OpenHomeScreen(container);
            var welcome = root.Q<Label>("WelcomeLabel").style.display.value;

            UI.DialogTests.Click(root.Q<Button>("NewButton"));

            Assert.Equal(DisplayStyle.Flex, welcome);
            Assert.Equal(new[] { "new" }, recorder.Calls);
            Assert.Null(container.Resolve<IViewRootFactory>().Panel.Q("HomeScreenView"));
        }

        [Fact]
        public void TheTutorialButtonStartsTheTutorialAndCloses()
        {
            using var backend = BackendStandIn.Start();
            var container = HomeScreenTabsTests.Scene();
            var (root, recorder, _) = OpenHomeScreen(container);

            UI.DialogTests.Click(root.Q<Button>("TutorialTabButton"));

            Assert.Equal(new[] { "tutorial" }, recorder.Calls);
            Assert.Null(container.Resolve<IViewRootFactory>().Panel.Q("HomeScreenView"));
        }
    }
}
