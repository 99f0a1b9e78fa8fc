using System.IO;
using UnityEngine;

namespace Studio.Application.Utility
{
    public static class StudioLauncherUtility
    {
        /// <summary>
        /// After a patch on macOS, marks the launcher and patcher in the app folder executable again.
        /// </summary>
        public static void ChangePermissionOfExecutableOnOSX(string appDirectory)
        {
            if (UnityEngine.Application.platform != RuntimePlatform.OSXPlayer)
            {
                return;
            }

            foreach (var file in Directory.GetFiles(appDirectory, "*", SearchOption.AllDirectories))
            {
                if (Path.GetExtension(file).Length == 0)
                {
                    File.SetUnixFileMode(file, File.GetUnixFileMode(file) | UnixFileMode.UserExecute | UnixFileMode.GroupExecute | UnixFileMode.OtherExecute);
                }
            }
        }
    }
}
