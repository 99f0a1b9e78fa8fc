using System;
using System.IO;
using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.Host;
using UnityEngine.SceneManagement;
using Zenject;

namespace Studio.Tests
{
    /// <summary>
    /// Loads the first scene the way host/ does, under a fresh root folder, without its start-up sequence.
    /// </summary>
    public static class HostScene
    {
        public static DiContainer LoadFirstScene(out string root, Action<string> beforeLoad = null)
        {
            root = Path.Combine(Path.GetTempPath(), "studio-tests", Path.GetRandomFileName());
            StudioHost.Prepare(root);
            beforeLoad?.Invoke(root);
            // The SDK's session is static: a sign-in of an earlier test would be restored as at a later start.
            LEGO.IntegrationSDK.LEGORoot.session?.Clear();
            SceneManager.LoadScene(0);
            // Tests of single parts drive them directly: the start-up sequence (Startup/StartupScene) stays out.
            UnityEngine.Object.DestroyImmediate(UnityEngine.Object.FindObjectOfType<UnityConfiguration>());
            UnityEngine.PlayerLoopStandIn.RunFrame();
            return UnityEngine.Object.FindObjectOfType<SceneContext>().Container;
        }

        /// <summary>
        /// Runs frames until the task ends, as the player loop does for the program's own async work.
        /// </summary>
        public static void RunFramesUntilDone(UniTask task, int timeoutSeconds = 20)
        {
            var done = task.AsTask();
            var deadline = DateTime.UtcNow.AddSeconds(timeoutSeconds);
            while (!done.IsCompleted && DateTime.UtcNow < deadline)
            {
                UnityEngine.PlayerLoopStandIn.RunFrame();
                Thread.Sleep(5);
            }

            Xunit.Assert.True(done.IsCompleted, "the task did not finish in time");
            done.GetAwaiter().GetResult();
        }
    }
}
