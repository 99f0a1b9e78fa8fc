using System;
using System.IO;
using System.Reflection;
using Studio.Tests.LDraw;
using UnityEngine.SceneManagement;
using Zenject;

namespace Studio.Tests.Undo
{
    /// <summary>
    /// The build-mode scene over the test LDraw library (LDraw/Data), with a model from LDraw/Data/models
    /// opened in the editor and a fresh undo history (the manager is a process-wide singleton that
    /// follows the editor it first saw).
    /// </summary>
    public static class UndoScene
    {
        public static DiContainer Open(string modelFileName, out BLStudio studio)
        {
            return Open(modelFileName, null, out studio);
        }

        /// <summary>
        /// With modelText, the model file is first written with that text.
        /// </summary>
        public static DiContainer Open(string modelFileName, string modelText, out BLStudio studio)
        {
            LDrawScene.Load(out var root);
            if (modelText != null)
            {
                File.WriteAllText(Path.Combine(root, "models", modelFileName), modelText);
            }
            SceneManager.LoadScene(1);
            UnityEngine.PlayerLoopStandIn.RunFrame();
            var container = UnityEngine.Object.FindObjectOfType<SceneContext>().Container;
            typeof(UndoRedoManager).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            studio = container.Resolve<BLStudio>();
            _ = container.Resolve<BLStudioWrapper>();
            _ = UndoRedoManager.Instance;
            studio.openModelByPath(Path.Combine(root, "models", modelFileName));
            return container;
        }

        /// <summary>
        /// Waits, as the program polls, until the condition holds (parts' models and physics are read
        /// on the library's threads).
        /// </summary>
        public static void WaitUntil(Func<bool> condition)
        {
            var deadline = DateTime.UtcNow.AddSeconds(10);
            while (!condition() && DateTime.UtcNow < deadline)
            {
                System.Threading.Thread.Sleep(5);
            }
            Xunit.Assert.True(condition());
        }
    }
}
