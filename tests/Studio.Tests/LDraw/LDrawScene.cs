/*
 * Builds a fresh program environment for each test. A random folder under the temp path is
 * prepared by StudioHost and filled with the Data folder beside this source file. Scene 0 is then
 * loaded and one frame run, and the container of its SceneContext is returned. Each Load call gets
 * its own root, so tests do not share files.
 */
using System.IO;
using System.Runtime.CompilerServices;
using Studio.Host;
using UnityEngine.SceneManagement;
using Zenject;

namespace Studio.Tests.LDraw
{
    /// <summary>
    /// Loads the first scene as HostScene does, with the test LDraw library (Data/) in the program's folders.
    /// </summary>
    public static class LDrawScene
    {
        public static DiContainer Load(out string root)
        {
            root = Path.Combine(Path.GetTempPath(), "studio-tests", Path.GetRandomFileName());
            StudioHost.Prepare(root);
            CopyDirectory(DataDirectory(), root);
            // The null-conditional call skips the clear when no session exists.
            LEGO.IntegrationSDK.LEGORoot.session?.Clear();
            SceneManager.LoadScene(0);
            // UnityConfiguration is removed from the loaded scene before the first frame runs.
            UnityEngine.Object.DestroyImmediate(UnityEngine.Object.FindObjectOfType<UnityConfiguration>());
            UnityEngine.PlayerLoopStandIn.RunFrame();
            return UnityEngine.Object.FindObjectOfType<SceneContext>().Container;
        }

        /// <summary>
        /// CallerFilePath fills thisFile at compile time with this source file's path, so Data is
        /// found next to the test sources.
        /// </summary>
        private static string DataDirectory([CallerFilePath] string thisFile = null)
        {
            return Path.Combine(Path.GetDirectoryName(thisFile), "Data");
        }

        /// <summary>
        /// Copies every file under source, keeping its relative subfolder and overwriting any
        /// existing file; empty folders are not copied.
        /// </summary>
        public static void CopyDirectory(string source, string target)
        {
            foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                string destination = Path.Combine(target, Path.GetRelativePath(source, file));
                Directory.CreateDirectory(Path.GetDirectoryName(destination));
                File.Copy(file, destination, true);
            }
        }
    }
}
