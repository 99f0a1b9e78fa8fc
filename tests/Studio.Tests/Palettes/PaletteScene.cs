using System;
using System.IO;
using System.Runtime.CompilerServices;
using Studio.Host;
using UnityEngine.SceneManagement;
using Zenject;

namespace Studio.Tests.Palettes
{
    /// <summary>
    /// Loads the first scene as HostScene does, with the test LDraw library and catalogue
    /// (LDraw/Data) and the files a test writes under the root before the program starts.
    /// </summary>
    public static class PaletteScene
    {
        public static DiContainer Load(out string root, Action<string> seed = null, Action<DiContainer> extraBindings = null)
        {
            root = Path.Combine(Path.GetTempPath(), "studio-tests", Path.GetRandomFileName());
            StudioHost.Prepare(root);
            string data = Path.Combine(ThisDirectory(), "..", "LDraw", "Data");
            foreach (string file in Directory.GetFiles(data, "*", SearchOption.AllDirectories))
            {
                string destination = Path.Combine(root, Path.GetRelativePath(data, file));
                Directory.CreateDirectory(Path.GetDirectoryName(destination));
                File.Copy(file, destination, true);
            }
            seed?.Invoke(root);
            // Another test's extra bindings must not reach this scene.
            SceneContext.ExtraBindingsInstallMethod = extraBindings;
            LEGO.IntegrationSDK.LEGORoot.session?.Clear();
            SceneManager.LoadScene(0);
            UnityEngine.Object.DestroyImmediate(UnityEngine.Object.FindObjectOfType<UnityConfiguration>());
            UnityEngine.PlayerLoopStandIn.RunFrame();
            return UnityEngine.Object.FindObjectOfType<SceneContext>().Container;
        }

        /// <summary>
        /// Writes a file under the root, making its folder.
        /// </summary>
        public static void Write(string root, string relativePath, string text)
        {
            string path = Path.Combine(root, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        private static string ThisDirectory([CallerFilePath] string thisFile = null)
        {
            return Path.GetDirectoryName(thisFile);
        }
    }
}
