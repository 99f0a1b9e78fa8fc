// Stand-in for the StandaloneFileBrowser library (the system's open and save dialogs). No dialog is shown:
// each call takes the next answer queued with Enqueue (the paths chosen), and an empty queue is a cancel.
using System.Collections.Concurrent;

namespace SFB
{
    public struct ExtensionFilter
    {
        public string Name;
        public string[] Extensions;

        public ExtensionFilter(string filterName, params string[] filterExtensions)
        {
            Name = filterName;
            Extensions = filterExtensions;
        }
    }

    public static class StandaloneFileBrowser
    {
        private static readonly ConcurrentQueue<string[]> s_Answers = new ConcurrentQueue<string[]>();

        /// <summary>
        /// The paths the next dialog gives, as if the user chose them.
        /// </summary>
        public static void Enqueue(params string[] paths) => s_Answers.Enqueue(paths);

        public static string[] OpenFilePanel(string title, string directory, ExtensionFilter[] extensions, bool multiselect)
        {
            return s_Answers.TryDequeue(out var paths) ? paths : new string[0];
        }

        public static string SaveFilePanel(string title, string directory, string defaultName, string extension)
        {
            return s_Answers.TryDequeue(out var paths) && paths.Length > 0 ? paths[0] : "";
        }
    }
}
