// Stand-in for the engine's PlayerPrefs: typed key/value store kept in PlayerPrefs.json under Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        sealed class Store
        {
            public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
            public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
            public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
        }

        static readonly object s_Gate = new object();
        static Store s_Store;
        static string s_File;

        // The store of the current persistentDataPath, read from disk when that folder is first used.
        static Store Current()
        {
            // Unity keeps prefs in the OS store (the registry on Windows, a plist on macOS); here
            // they live in one JSON file, and changing persistentDataPath makes later calls use
            // another file.
            var file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
            if (s_Store != null && s_File == file) return s_Store;
            s_File = file;
            s_Store = null;
            try
            {
                if (File.Exists(file)) s_Store = JsonSerializer.Deserialize<Store>(File.ReadAllText(file));
            }
            catch (Exception e)
            {
                Debug.LogWarning("PlayerPrefs: could not read " + file + ": " + e.Message);
            }
            return s_Store ??= new Store();
        }

        static void Set<T>(string key, T value, Func<Store, Dictionary<string, T>> pick)
        {
            lock (s_Gate)
            {
                var store = Current();
                store.ints.Remove(key);
                store.floats.Remove(key);
                store.strings.Remove(key);
                pick(store)[key] = value;
            }
        }

        static T Get<T>(string key, T defaultValue, Func<Store, Dictionary<string, T>> pick)
        {
            lock (s_Gate) return pick(Current()).TryGetValue(key, out var value) ? value : defaultValue;
        }

        public static void SetInt(string key, int value) => Set(key, value, s => s.ints);
        public static void SetFloat(string key, float value) => Set(key, value, s => s.floats);
        public static void SetString(string key, string value) => Set(key, value ?? "", s => s.strings);
        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) => Get(key, defaultValue, s => s.ints);
        public static float GetFloat(string key) => GetFloat(key, 0f);
        public static float GetFloat(string key, float defaultValue) => Get(key, defaultValue, s => s.floats);
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) => Get(key, defaultValue, s => s.strings);

        public static bool HasKey(string key)
        {
            lock (s_Gate)
            {
                var s = Current();
                return s.ints.ContainsKey(key) || s.floats.ContainsKey(key) || s.strings.ContainsKey(key);
            }
        }

        public static void DeleteKey(string key)
        {
            lock (s_Gate)
            {
                var s = Current();
                s.ints.Remove(key);
                s.floats.Remove(key);
                s.strings.Remove(key);
            }
        }

        public static void DeleteAll()
        {
            lock (s_Gate)
            {
                Current();
                s_Store = new Store();
            }
        }

        // Writes the store to disk (the player loop also saves on quit).
        public static void Save()
        {
            lock (s_Gate)
            {
                var store = Current();
                var tmp = s_File + ".tmp";
                File.WriteAllText(tmp, JsonSerializer.Serialize(store, new JsonSerializerOptions { WriteIndented = true }));
                File.Move(tmp, s_File, true);
            }
        }
    }
}
