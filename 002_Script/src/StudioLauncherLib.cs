using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Script.Supports;
using StudioPath = Script.Supports.StudioPath;
using Debug = UnityEngine.Debug;

/// <summary>
/// The link between the program and its launcher: the launcher's arguments, the patcher that installs
/// a new version, and the executable permission of installed files.
/// </summary>
public static class StudioLauncherLib
{
    private static Dictionary<string, List<string>> s_arguments;

    /// <summary>
    /// The command-line arguments, read once: "-name" starts a key whose values are the words after
    /// it; words before any key are the files to open ("files"). Callers may clear what they used.
    /// </summary>
    public static Dictionary<string, List<string>> parseArguments()
    {
        if (s_arguments != null)
        {
            return s_arguments;
        }

        s_arguments = new Dictionary<string, List<string>>();
        var key = "files";
        var args = Environment.GetCommandLineArgs();
        for (var i = 1; i < args.Length; i++)
        {
            if (args[i].StartsWith("-"))
            {
                key = args[i].TrimStart('-');
                if (!s_arguments.ContainsKey(key))
                {
                    s_arguments[key] = new List<string>();
                }

                continue;
            }

            if (!s_arguments.TryGetValue(key, out var values))
            {
                s_arguments[key] = values = new List<string>();
            }

            values.Add(args[i]);
        }

        return s_arguments;
    }

    /// <summary>
    /// Only macOS registers the launcher with the system; elsewhere there is nothing to register.
    /// </summary>
    public static void RegisterStudioLauncherOnOSX()
    {
    }

    /// <summary>
    /// The patcher program in the patcher folder.
    /// </summary>
    public static string PatcherExecutablePath =>
        Path.Combine(StudioPathBase<StudioPath.PatcherDirectory>.Instance.Path, OperatingSystem.IsWindows() ? "Patcher.exe" : "Patcher");

    /// <summary>
    /// Starts the patcher, which downloads the new version for the next start.
    /// </summary>
    public static void LaunchPatcher()
    {
        var patcher = PatcherExecutablePath;
        if (!File.Exists(patcher))
        {
            Debug.LogError("No patcher at " + patcher);
            return;
        }

        changePermissionOfExecutable(patcher);
        Process.Start(new ProcessStartInfo(patcher) { UseShellExecute = false, WorkingDirectory = Path.GetDirectoryName(patcher) });
    }

    /// <summary>
    /// Makes the file executable (the patcher when path is null) where the system keeps that
    /// permission; Windows needs nothing.
    /// </summary>
    public static void changePermissionOfExecutable(string path)
    {
        path ??= PatcherExecutablePath;
        if (OperatingSystem.IsWindows() || !File.Exists(path))
        {
            return;
        }

        File.SetUnixFileMode(path, File.GetUnixFileMode(path) | UnixFileMode.UserExecute | UnixFileMode.GroupExecute | UnixFileMode.OtherExecute);
    }
}
