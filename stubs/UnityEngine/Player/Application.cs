// Stand-in for the engine's Application: folders, platform and product facts, OpenURL (hands the URL to a settable browser, else prints) and Quit (a flag the loop reads).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public static class Application
    {
        static string s_DataPath, s_PersistentDataPath, s_TemporaryCachePath, s_StreamingAssetsPath;
        static RuntimePlatform? s_Platform;
        static string s_ProductName, s_CompanyName = "", s_Version;
        static volatile bool s_QuitRequested;
        static volatile bool s_QuitCancelled;

        /// <summary>
        /// Stand-in only: the folders the engine would provide; call at start. A null argument keeps that folder's default
        /// (Data, PersistentData, TemporaryCache and Data/StreamingAssets under the current directory).
        /// </summary>
        public static void SetFolders(string dataPath, string persistentDataPath, string temporaryCachePath, string streamingAssetsPath)
        {
            s_DataPath = dataPath;
            s_PersistentDataPath = persistentDataPath;
            s_TemporaryCachePath = temporaryCachePath;
            s_StreamingAssetsPath = streamingAssetsPath;
        }

        /// <summary>Stand-in only: product facts (null keeps the default: entry assembly name and version, empty company).</summary>
        public static void SetProductInfo(string productName, string companyName, string version)
        {
            s_ProductName = productName;
            s_CompanyName = companyName ?? "";
            s_Version = version;
        }

        /// <summary>Stand-in only: the platform to report (default: the player platform of the OS this runs on).</summary>
        public static void SetPlatform(RuntimePlatform platform) => s_Platform = platform;

        static string Folder(string set, string fallback, bool create)
        {
            var path = (set ?? Path.Combine(Directory.GetCurrentDirectory(), fallback)).Replace('\\', '/');
            if (create) Directory.CreateDirectory(path);
            return path;
        }

        public static string dataPath => Folder(s_DataPath, "Data", false);
        public static string persistentDataPath => Folder(s_PersistentDataPath, "PersistentData", true);
        public static string temporaryCachePath => Folder(s_TemporaryCachePath, "TemporaryCache", true);
        public static string streamingAssetsPath => Folder(s_StreamingAssetsPath, "Data/StreamingAssets", false);

        public static RuntimePlatform platform =>
            s_Platform ?? (RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? RuntimePlatform.WindowsPlayer
                : RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? RuntimePlatform.OSXPlayer
                : RuntimePlatform.LinuxPlayer);

        /// <summary>
        /// These values are fixed in the stub: isEditor is always false, and isPlaying and
        /// isFocused are always true, while Unity's isFocused follows whether the player window has
        /// focus.
        /// </summary>
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static bool isFocused => true;
        public static int targetFrameRate { get; set; } = -1;

        public static string productName => s_ProductName ?? Assembly.GetEntryAssembly()?.GetName().Name ?? "";
        public static string companyName => s_CompanyName;
        public static string version => s_Version ?? Assembly.GetEntryAssembly()?.GetName().Version?.ToString(3) ?? "1.0.0";

        public static NetworkReachability internetReachability =>
            NetworkInterface.GetIsNetworkAvailable() ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;

        static readonly Dictionary<string, SystemLanguage> s_Languages = new Dictionary<string, SystemLanguage>
        {
            ["af"] = SystemLanguage.Afrikaans, ["ar"] = SystemLanguage.Arabic, ["eu"] = SystemLanguage.Basque,
            ["be"] = SystemLanguage.Belarusian, ["bg"] = SystemLanguage.Bulgarian, ["ca"] = SystemLanguage.Catalan,
            ["cs"] = SystemLanguage.Czech, ["da"] = SystemLanguage.Danish, ["nl"] = SystemLanguage.Dutch,
            ["en"] = SystemLanguage.English, ["iv"] = SystemLanguage.English, ["et"] = SystemLanguage.Estonian,
            ["fo"] = SystemLanguage.Faroese, ["fi"] = SystemLanguage.Finnish, ["fr"] = SystemLanguage.French,
            ["de"] = SystemLanguage.German, ["el"] = SystemLanguage.Greek, ["he"] = SystemLanguage.Hebrew,
            ["hu"] = SystemLanguage.Hungarian, ["is"] = SystemLanguage.Icelandic, ["id"] = SystemLanguage.Indonesian,
            ["it"] = SystemLanguage.Italian, ["ja"] = SystemLanguage.Japanese, ["ko"] = SystemLanguage.Korean,
            ["lv"] = SystemLanguage.Latvian, ["lt"] = SystemLanguage.Lithuanian, ["nb"] = SystemLanguage.Norwegian,
            ["nn"] = SystemLanguage.Norwegian, ["no"] = SystemLanguage.Norwegian, ["pl"] = SystemLanguage.Polish,
            ["pt"] = SystemLanguage.Portuguese, ["ro"] = SystemLanguage.Romanian, ["ru"] = SystemLanguage.Russian,
            ["sr"] = SystemLanguage.SerboCroatian, ["hr"] = SystemLanguage.SerboCroatian, ["bs"] = SystemLanguage.SerboCroatian,
            ["sk"] = SystemLanguage.Slovak, ["sl"] = SystemLanguage.Slovenian, ["es"] = SystemLanguage.Spanish,
            ["sv"] = SystemLanguage.Swedish, ["th"] = SystemLanguage.Thai, ["tr"] = SystemLanguage.Turkish,
            ["uk"] = SystemLanguage.Ukrainian, ["vi"] = SystemLanguage.Vietnamese
        };

        public static SystemLanguage systemLanguage
        {
            get
            {
                var culture = CultureInfo.CurrentUICulture;
                if (culture.TwoLetterISOLanguageName == "zh")
                    return culture.Name.Contains("Hant") || culture.Name.EndsWith("TW") || culture.Name.EndsWith("HK") || culture.Name.EndsWith("MO")
                        ? SystemLanguage.ChineseTraditional : SystemLanguage.ChineseSimplified;
                return s_Languages.TryGetValue(culture.TwoLetterISOLanguageName, out var language) ? language : SystemLanguage.Unknown;
            }
        }

        /// <summary>Stand-in only: the browser OpenURL hands the URL to (null: the URL is printed).</summary>
        public static Action<string> OpenURLHandler { get; set; }

        public static void OpenURL(string url)
        {
            if (OpenURLHandler != null) OpenURLHandler(url);
            else Console.Out.WriteLine("Application.OpenURL: " + url);
        }

        /// <summary>
        /// Unity's Quit starts shutting the player down; here it only sets the flag read through
        /// QuitRequestedStandIn, and nothing stops until the loop checks it.
        /// </summary>
        public static void Quit() => s_QuitRequested = true;

        // Called from OnApplicationQuit to keep running (the loop then goes on).
        public static void CancelQuit() => s_QuitCancelled = true;

        internal static bool QuitRequestedStandIn => s_QuitRequested;

        internal static void ResetQuitStandIn()
        {
            s_QuitRequested = false;
            s_QuitCancelled = false;
        }

        // Clears the request flags; returns whether CancelQuit was called since the last call.
        internal static bool TakeQuitCancelledStandIn()
        {
            bool cancelled = s_QuitCancelled;
            s_QuitCancelled = false;
            if (cancelled) s_QuitRequested = false;
            return cancelled;
        }
    }
}
