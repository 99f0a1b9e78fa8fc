// Stand-in for the engine's Resources: loads assets from files under <output>/Resources, registered assets and prefabs.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly object s_Gate = new object();
        static readonly List<(Type type, Func<string, Object> load)> s_Loaders = new List<(Type, Func<string, Object>)>();
        static readonly Dictionary<string, Object> s_Assets = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<string, Action<GameObject>> s_Prefabs = new Dictionary<string, Action<GameObject>>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<(string, Type), Object> s_Cache = new Dictionary<(string, Type), Object>();
        static readonly HashSet<string> s_TextExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            { ".txt", ".json", ".bytes", ".xml", ".csv", ".html", ".htm", ".yaml", ".yml", ".fnt", ".md" };
        static string s_Root;

        /// <summary>Stand-in only: the folder that plays the Resources folder (default: AppContext.BaseDirectory/Resources).</summary>
        public static void SetRootFolder(string folder)
        {
            lock (s_Gate) { s_Root = folder; s_Cache.Clear(); }
        }

        static string Root => s_Root ?? Path.Combine(AppContext.BaseDirectory, "Resources");

        /// <summary>
        /// Stand-in only: a loader for files of an asset type. It gets the full path of a file whose name (without
        /// extension) matches the requested resource and returns the asset, or null when it cannot read that file.
        /// Later registrations are tried first; TextAsset for text and .bytes files is built in.
        /// </summary>
        public static void RegisterLoader(Type assetType, Func<string, Object> loader)
        {
            lock (s_Gate) { s_Loaders.Insert(0, (assetType, loader)); s_Cache.Clear(); }
        }

        /// <summary>Stand-in only: an asset that Load returns for this resource path (no extension).</summary>
        public static void RegisterAsset(string path, Object asset)
        {
            lock (s_Gate) { s_Assets[Normalize(path)] = asset; s_Cache.Clear(); }
        }

        /// <summary>
        /// Stand-in only: a prefab for this resource path, built on first load by build(gameObject). The template takes no
        /// part in scenes or lifecycle; Instantiate copies it into the scene.
        /// </summary>
        public static void RegisterPrefab(string path, Action<GameObject> build)
        {
            lock (s_Gate) s_Prefabs[Normalize(path)] = build;
        }

        static string Normalize(string path) => (path ?? "").Replace('\\', '/').Trim('/');

        public static Object Load(string path) => Load(path, typeof(Object));

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path, Type systemTypeInstance)
        {
            path = Normalize(path);
            var type = systemTypeInstance ?? typeof(Object);
            lock (s_Gate)
            {
                if (s_Cache.TryGetValue((path, type), out var cached) && cached) return cached;
                var asset = LoadUncached(path, type);
                if (asset) s_Cache[(path, type)] = asset;
                return asset;
            }
        }

        static Object LoadUncached(string path, Type type)
        {
            if (s_Assets.TryGetValue(path, out var registered) && registered && type.IsInstanceOfType(registered))
                return registered;

            if (type.IsAssignableFrom(typeof(GameObject)) && s_Prefabs.TryGetValue(path, out var build))
            {
                var prefab = BuildPrefab(path, build);
                s_Assets[path] = prefab;
                return prefab;
            }

            foreach (var file in CandidateFiles(path))
            {
                foreach (var (assetType, load) in s_Loaders)
                {
                    if (!type.IsAssignableFrom(assetType)) continue;
                    var asset = load(file);
                    if (asset) return Named(asset, file);
                }
                if (type.IsAssignableFrom(typeof(TextAsset)) && s_TextExtensions.Contains(Path.GetExtension(file)))
                    return Named(new TextAsset(File.ReadAllBytes(file)), file);
            }
            return null;
        }

        static Object Named(Object asset, string file)
        {
            if (string.IsNullOrEmpty(asset.name)) asset.name = Path.GetFileNameWithoutExtension(file);
            return asset;
        }

        static GameObject BuildPrefab(string path, Action<GameObject> build)
        {
            bool was = Lifecycle.CreatingAsset;
            Lifecycle.CreatingAsset = true;
            try
            {
                var go = new GameObject(path.Substring(path.LastIndexOf('/') + 1));
                build(go);
                return go;
            }
            finally
            {
                Lifecycle.CreatingAsset = was;
            }
        }

        static IEnumerable<string> CandidateFiles(string path)
        {
            var full = Path.Combine(Root, path.Replace('/', Path.DirectorySeparatorChar));
            var dir = Path.GetDirectoryName(full);
            var name = Path.GetFileName(full);
            if (string.IsNullOrEmpty(name) || !Directory.Exists(dir)) return Array.Empty<string>();
            var files = new List<string>();
            foreach (var f in Directory.EnumerateFiles(dir))
                if (string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase) &&
                    !f.EndsWith(".meta", StringComparison.OrdinalIgnoreCase))
                    files.Add(f);
            files.Sort(StringComparer.Ordinal);
            return files;
        }

        // Every asset in the folder at path and its subfolders.
        public static T[] LoadAll<T>(string path) where T : Object
        {
            path = Normalize(path);
            var names = new SortedSet<string>(StringComparer.OrdinalIgnoreCase);
            var prefix = path.Length == 0 ? "" : path + "/";
            lock (s_Gate)
            {
                foreach (var key in s_Assets.Keys) if (key.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) names.Add(key);
                foreach (var key in s_Prefabs.Keys) if (key.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) names.Add(key);
            }
            var dir = Path.Combine(Root, path.Replace('/', Path.DirectorySeparatorChar));
            if (Directory.Exists(dir))
            {
                foreach (var f in Directory.EnumerateFiles(dir, "*", SearchOption.AllDirectories))
                {
                    if (f.EndsWith(".meta", StringComparison.OrdinalIgnoreCase)) continue;
                    var rel = Path.GetRelativePath(Root, f).Replace(Path.DirectorySeparatorChar, '/');
                    int dot = rel.LastIndexOf('.');
                    names.Add(dot > rel.LastIndexOf('/') ? rel.Substring(0, dot) : rel);
                }
            }
            var result = new List<T>();
            foreach (var name in names)
                if (Load(name, typeof(T)) is T asset && !result.Contains(asset)) result.Add(asset);
            return result.ToArray();
        }

        // Every live object of the type, including inactive objects and assets.
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            var result = new List<T>();
            foreach (var o in Object.AllLiveObjectsStandIn())
                if (o is T t) result.Add(t);
            return result.ToArray();
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            op.SetDone();
            return op;
        }
    }
}
