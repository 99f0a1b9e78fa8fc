using System;
using System.IO;
using SFB;

namespace Script.UI_Script.Toolkit.Handlers
{
    /// <summary>
    /// The system's file dialogs for models; the static events tell when one is open, so screens
    /// can block their input meanwhile.
    /// </summary>
    public class FileBrowserHelper
    {
        private static readonly ExtensionFilter[] s_ModelExtensions =
        {
            new ExtensionFilter("Models", "io", "ldr", "mpd", "dat", "lxf", "lxfml")
        };

        public static event Action FileBrowserOpened;
        public static event Action FileBrowserClosed;

        public static FileBrowserHelper Current { get; } = new FileBrowserHelper();

        /// <summary>
        /// Asks for a model file and opens it; the callback runs once it is opened, not on cancel.
        /// </summary>
        public void OpenModel(Action onOpened)
        {
            var paths = ShowDialog(() => StandaloneFileBrowser.OpenFilePanel("Open", "", s_ModelExtensions, false));
            if (paths.Length == 0 || string.IsNullOrEmpty(paths[0]) || !File.Exists(paths[0]))
            {
                return;
            }

            BLStudio.Instance.openModelByPath(paths[0]);
            onOpened?.Invoke();
        }

        /// <summary>
        /// Asks where to save a model; the callback gets the path, and does not run on cancel.
        /// </summary>
        public void SaveModel(Action<string> onSelected)
        {
            SaveModel(onSelected, null);
        }

        /// <summary>
        /// As SaveModel, with onCancelled run when no path is chosen.
        /// </summary>
        public void SaveModel(Action<string> onSelected, Action onCancelled)
        {
            var path = ShowDialog(() => new[] { StandaloneFileBrowser.SaveFilePanel("Save", "", "Untitled Model", "io") })[0];
            if (!string.IsNullOrEmpty(path))
            {
                onSelected?.Invoke(path);
            }
            else
            {
                onCancelled?.Invoke();
            }
        }

        private static string[] ShowDialog(Func<string[]> show)
        {
            FileBrowserOpened?.Invoke();
            try
            {
                return show() ?? Array.Empty<string>();
            }
            finally
            {
                FileBrowserClosed?.Invoke();
            }
        }
    }
}
