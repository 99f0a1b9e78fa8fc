/*
 * Opens the home screen through its factory in one of two ways. One is the first scene with a
 * recording model loader bound; the other is the build-mode scene, where the game world opens it
 * at start. Tests drive its buttons, toggles and keyboard shortcuts. A tab counts as visible when
 * its element lacks the inactive-tab class, and a closed screen shows as HomeScreenView missing
 * from the panel. What the screen asked to open is read from the recorder or from the editor's
 * loaded file.
 */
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
        /// <summary>
        /// Records one line per load request, so tests can check which model action the home screen
        /// took.
        /// </summary>
        private class Recorder : IModelLoaderService
        {
            public readonly List<string> Calls = new List<string>();

            public void openModelByPath(string path, bool setToModified = false, string defaultFilePath = null, bool addToRecentlyOpenedModels = true, bool async = false) => Calls.Add("open " + path);
            public void openModelByLDrawFile(LDrawFile ldrawFile) => Calls.Add("open file");
            /// <summary>
            /// Completes at once, so the home screen carries on without a real load.
            /// </summary>
            public UniTask newEmptyModel()
            {
                Calls.Add("new");
                return UniTask.CompletedTask;
            }
        }

        /// <summary>
        /// The quit signal is declared and the recorder bound before the factory runs, so the home
        /// screen can resolve both. The panel's HomeScreenView element is returned as the root for
        /// queries.
        /// </summary>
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
            // The preference is read before the toggle is clicked, so the final check expects it
            // flipped.
            var showOnStart = container.Resolve<IHomeScreenPreferences>().ShowOnStart.Value;

            UI.DialogTests.Click(root.Q<Button>("GalleryTabButton"));
            var galleryShown = IsShown(root, "HomeScreen_GalleryTab");
            // Opening details from the gallery makes Back return to the gallery, and the back
            // label shows the last-tab text.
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
            // Read before New is clicked, because New closes the screen.
            var welcome = root.Q<Label>("WelcomeLabel").style.display.value;

            // New reaches the model loader as a single 'new' call and removes the home screen from
            // the panel.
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

            // The tutorial button closes the screen without any loader call.
            UI.DialogTests.Click(root.Q<Button>("TutorialTabButton"));

            Assert.Empty(recorder.Calls);
            Assert.Null(container.Resolve<IViewRootFactory>().Panel.Q("HomeScreenView"));
        }

        /// <summary>
        /// The build-mode scene, where GameWorld opens the home screen at start, with keys the user bound to the
        /// home screen's close (Ctrl+W) and forward (Ctrl+RightArrow); returns the screen's panel once it is open.
        /// </summary>
        private static (DiContainer, VisualElement) BuildModeWithHomeScreenKeys()
        {
            // The first scene is loaded to reach its SceneContext. Its preferences get the two key
            // bindings before the build-mode scene loads.
            Studio.Tests.LDraw.LDrawScene.Load(out _);
            var keys = Object.FindObjectOfType<SceneContext>().Container.Resolve<global::Preferences>().KeyboardShortcutPref.KeyStringToShortcutItemDic;
            keys["ctrl+w"] = Studio.DataModel.Preferences.DataTypes.KeyboardShortcutItemT.Generic_Close;
            keys["ctrl+rightarrow"] = Studio.DataModel.Preferences.DataTypes.KeyboardShortcutItemT.Toggle_ForwardGesture;
            var container = Studio.Tests.Editor.EditorScene.LoadBuildMode();
            var panel = container.Resolve<IViewRootFactory>().Panel;
            // Frames run until the game world has opened the home screen.
            Studio.Tests.Editor.EditorScene.RunFramesUntil(() => panel.Q("HomeScreenView") != null);
            return (container, panel);
        }

        /// <summary>
        /// Ctrl and the key pressed, as the player loop hands key events to the shortcut manager.
        /// </summary>
        private static void PressCtrl(KeyCode key)
        {
            // Ctrl is held across one frame in which the queued key-down is handled. It is
            // released in finally so a failing frame does not leave it held for later tests.
            Input.SetKey(KeyCode.LeftControl, true);
            try
            {
                Event.QueueStandIn(new Event { rawType = EventType.KeyDown, keyCode = key });
                PlayerLoopStandIn.RunFrame();
            }
            finally
            {
                Input.SetKey(KeyCode.LeftControl, false);
            }
        }

        [Fact]
        public void HelpForumFeedbackAndTheLogoOpenTheirLinks()
        {
            using var backend = BackendStandIn.Start();
            var container = HomeScreenTabsTests.Scene();
            var (root, _, _) = OpenHomeScreen(container);
            var opened = new List<string>();
            UnityEngine.Application.OpenURLHandler = opened.Add;
            var links = container.Resolve<IExternalLinksService>();
            var expected = new List<string>();
            // The expected URLs come from the links service for help, forum, feedback and landing
            // page, in the same order as the clicks below.
            foreach (var key in new[] { ExternalLinkKeyEnum.HelpPage, ExternalLinkKeyEnum.UserForum, ExternalLinkKeyEnum.Forum_SubmitFeedback_EA, ExternalLinkKeyEnum.StudioLandingPage })
            {
                Assert.True(links.TryGetExternalLink(key, out var url));
                expected.Add(url);
            }

            UI.DialogTests.Click(root.Q<Button>("HelpTabButton"));
            UI.DialogTests.Click(root.Q<Button>("ForumTabButton"));
            UI.DialogTests.Click(root.Q<Button>("FeedbackTabButton"));
            UI.DialogTests.Click(root.Q("StudioLogo"));
            // Feedback opens only in early access builds; this build is not one.
            expected.RemoveAt(2);

            // The removal of the feedback URL above only matches this build if it is not early
            // access, so that is asserted alongside the URL list.
            Assert.False(container.Resolve<Script.Services.Info.IAppVersionService>().IsEarlyAccess);
            Assert.Equal(expected, opened);
        }

        [Fact]
        public void SigningInShowsTheUsersNameAndSignOutShowsSignInAgain()
        {
            using var backend = BackendStandIn.Start();
            var container = IntegrationSDK.SignInStandIn.StartProgram();
            var (root, _, _) = OpenHomeScreen(container);
            var panel = container.Resolve<IViewRootFactory>().Panel;

            // Sign In brings up a dialog whose Okay is clicked. A dialog titled 'Sign in
            // successful' is then awaited and closed.
            UI.DialogTests.Click(root.Q<Button>("SignInButton"));
            UI.DialogTests.Click(panel.Q("OkayButton"));
            IntegrationSDK.SignInStandIn.WaitFor(() => panel.Query<Label>("TitleLabel").ToList().Exists(l => l.text == "Sign in successful"));
            UI.DialogTests.Click(panel.Q("OkayButton"));
            // The name and the signed-in element are read while signed in, before Sign Out is
            // clicked.
            var name = root.Q<Label>("UsernameLabel").text;
            var signedIn = root.Q("SignedInElement").style.display.value;
            UI.DialogTests.Click(root.Q<Button>("SignOutButton"));
            // Sign-out is awaited until the Sign In button shows again.
            HostScene.RunFramesUntilDone(UniTask.WaitUntil(() => root.Q<Button>("SignInButton").style.display.value == DisplayStyle.Flex));

            Assert.Equal("TestBuilder", name);
            Assert.Equal(DisplayStyle.Flex, signedIn);
            Assert.Equal(DisplayStyle.None, root.Q("SignedInElement").style.display.value);
        }

        [Fact]
        public void ForwardReturnsToTheDetailsThatBackLeft()
        {
            using var backend = BackendStandIn.Start();
            var (_, root) = BuildModeWithHomeScreenKeys();
            // Waits until the staff picks section has an image button to click, since the picks
            // load from the backend.
            Studio.Tests.Editor.EditorScene.RunFramesUntil(() => root.Q("HomeScreen_StaffPicksSection").Q<Button>("ImageButton") != null);
            UI.DialogTests.Click(root.Q("HomeScreen_StaffPicksSection").Q<Button>("ImageButton"));
            var detailsShown = IsShown(root, "HomeScreen_ModelDetailsTab");
            UI.DialogTests.Click(root.Q<Button>("BackButton"));
            var backShown = IsShown(root, "HomeScreen_HomeTab");

            // Ctrl+RightArrow is the forward gesture bound above. It is expected to bring back the
            // details that Back left.
            PressCtrl(KeyCode.RightArrow);

            Assert.True(detailsShown);
            Assert.True(backShown);
            Assert.True(IsShown(root, "HomeScreen_ModelDetailsTab"));
            Assert.False(IsShown(root, "HomeScreen_HomeTab"));
        }

        [Fact]
        public void OpenAsksForAFileOpensItAndCloses()
        {
            using var backend = BackendStandIn.Start();
            var container = Studio.Tests.Editor.EditorScene.Load(out var folder);
            var panel = container.Resolve<IViewRootFactory>().Panel;
            Studio.Tests.Editor.EditorScene.RunFramesUntil(() => panel.Q("HomeScreenView") != null);
            var path = System.IO.Path.Combine(folder, "models", "house.ldr");
            // Queued so the open file dialog returns house.ldr's path.
            SFB.StandaloneFileBrowser.Enqueue(path);

            // Open asks for the file, opens it in the editor and closes the home screen.
            UI.DialogTests.Click(panel.Q<Button>("OpenButton"));

            Assert.Equal(path, container.Resolve<BLStudio>().LoadedFile.FilePath);
            Assert.Null(panel.Q("HomeScreenView"));
        }

        [Fact]
        public void CloseWithNoFileOpenStartsANewFile()
        {
            using var backend = BackendStandIn.Start();
            var (container, panel) = BuildModeWithHomeScreenKeys();
            // No file is loaded while the home screen first shows.
            var before = container.Resolve<BLStudio>().LoadedFile;

            // Ctrl+W is bound to the generic close. With no file open, closing the home screen is
            // expected to start a new file.
            PressCtrl(KeyCode.W);
            Studio.Tests.Editor.EditorScene.RunFramesUntil(() => panel.Q("HomeScreenView") == null);

            Assert.Null(before);
            Assert.NotNull(container.Resolve<BLStudio>().LoadedFile);
        }
    }
}
