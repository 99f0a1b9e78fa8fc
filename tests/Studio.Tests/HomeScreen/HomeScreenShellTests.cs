using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Script.Preference;
using Script.Services;
using Script.Services.LEGOSetImport.Categories;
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
    /// The home screen's shell through IHomeScreenController.Factory, in the first scene. The model loader
    /// it needs is bound by the build-mode scene, so the test binds one that records.
    /// </summary>
    public class HomeScreenShellTests
    {
        private class Recorder : IModelLoaderService
        {
            public readonly List<string> Calls = new List<string>();

            public void openModelByPath(string path, bool setToModified = false, string defaultFilePath = null, bool addToRecentlyOpenedModels = true, bool async = false) => Calls.Add("open " + path);
            public void openModelByLDrawFile(LDrawFile ldrawFile) => Calls.Add("open file");
            public UniTask newEmptyModel()
            {
                Calls.Add("new");
                return UniTask.CompletedTask;
            }
        }

        private static (VisualElement, Recorder, IHomeScreenController) OpenHomeScreen(DiContainer container)
        {
            var recorder = new Recorder();
            // The build-mode scene declares the quit signal, which the home screen hears.
            container.DeclareSignal<Studio.Application.Signals.TryingToQuitSignal>();
            container.Bind<IModelLoaderService>().FromInstance(recorder).AsSingle();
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
        public void TheTutorialButtonClosesTheHomeScreenAndOpensNoFile()
        {
            using var backend = BackendStandIn.Start();
            var container = HomeScreenTabsTests.Scene();
            var (root, recorder, _) = OpenHomeScreen(container);

            UI.DialogTests.Click(root.Q<Button>("TutorialTabButton"));

            Assert.Empty(recorder.Calls);
            Assert.Null(container.Resolve<IViewRootFactory>().Panel.Q("HomeScreenView"));
        }
    }
}
