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
        public static DiContainer Load(out string root)
        {
            LDrawScene.Load(out root);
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
