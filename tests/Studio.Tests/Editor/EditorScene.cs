using System;
using System.Diagnostics;
using System.Threading;
using Studio.Tests.LDraw;
using UnityEngine.SceneManagement;
using Zenject;

namespace Studio.Tests.Editor
{
    /// <summary>
    /// The build-mode scene as the start reaches it, over the test LDraw library (LDraw/Data).
    /// </summary>
    public static class EditorScene
    {
        public static DiContainer Load(out string root, bool showHomeScreen = true)
        {
            LDrawScene.Load(out root);
            UnityEngine.Object.FindObjectOfType<SceneContext>().Container.Resolve<Script.Preference.IHomeScreenPreferences>().ShowOnStart.Value = showHomeScreen;
            return LoadBuildMode();
        }

        /// <summary>
        /// From the first scene, the build-mode scene, as the start-up loads it at its end.
        /// </summary>
        public static DiContainer LoadBuildMode()
        {
            // A user who has run the program before, at the rendering quality of the test library's
            // part index (cachedLibraryPath_2), without the licence notice.
            var preferences = UnityEngine.Object.FindObjectOfType<SceneContext>().Container.Resolve<global::Preferences>();
            preferences.BLStudioConfig.IsTheFirstRun = false;
            preferences.BLStudioConfig.DontShowAcceptNewSoftwareLicense_2_1_8 = true;
            preferences.Appearance.RenderingQuality.Value = 2;
            preferences.SaveAll();
            SceneManager.LoadScene(1);
            UnityEngine.PlayerLoopStandIn.RunFrame();
            return UnityEngine.Object.FindObjectOfType<SceneContext>().Container;
        }

        /// <summary>
        /// The build-mode scene for a user who does not open the home screen on start, with a model of the test
        /// library open; the open ends in the next frame, which starts with an empty selection.
        /// </summary>
        public static DiContainer Open(string model, out BLStudio studio)
        {
            var container = Load(out var root, false);
            studio = container.Resolve<BLStudio>();
            studio.openModelByPath(System.IO.Path.Combine(root, "models", model));
            UnityEngine.PlayerLoopStandIn.RunFrame();
            return container;
        }

        /// <summary>
        /// Runs frames until the condition holds, as the player loop does while the program works.
        /// </summary>
        public static void RunFramesUntil(Func<bool> condition, int timeoutSeconds = 20)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Xunit.Assert.True(watch.Elapsed < TimeSpan.FromSeconds(timeoutSeconds), "timed out");
                UnityEngine.PlayerLoopStandIn.RunFrame();
                Thread.Sleep(5);
            }
        }
    }
}
