// Stand-in for the engine's SceneManager: loads scenes that the host registered; a load replaces the previous scene's objects.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        sealed class Entry
        {
            public int BuildIndex;
            public string Name;
            public Action Compose;
        }

        static readonly Dictionary<int, Entry> s_Scenes = new Dictionary<int, Entry>();
        static Scene s_Active;
        static Entry s_Pending;

        internal static int ActiveSceneHandle => s_Active.HandleStandIn;

        /// <summary>
        /// Stand-in only: registers a scene. compose creates its objects (new GameObject, AddComponent, setting serialized
        /// fields); Awake and OnEnable of what it creates run after it returns, ordered by [DefaultExecutionOrder] then creation.
        /// </summary>
        public static void RegisterScene(int buildIndex, string name, Action compose)
        {
            s_Scenes[buildIndex] = new Entry { BuildIndex = buildIndex, Name = name ?? "", Compose = compose };
        }

        public static Scene GetActiveScene() => s_Active;

        internal static Scene SceneFromHandle(int handle) =>
            s_Scenes.TryGetValue(handle - 1, out var e) ? new Scene(e.BuildIndex, e.Name) : default;

        public static void LoadScene(int sceneBuildIndex)
        {
            if (!s_Scenes.TryGetValue(sceneBuildIndex, out var entry))
                throw new ArgumentException("Scene with build index " + sceneBuildIndex + " is not registered.");
            Load(entry);
        }

        public static void LoadScene(string sceneName)
        {
            foreach (var entry in s_Scenes.Values)
                if (entry.Name == sceneName || entry.Name.EndsWith("/" + sceneName)) { Load(entry); return; }
            throw new ArgumentException("Scene '" + sceneName + "' is not registered.");
        }

        // Inside a frame the load happens when the frame ends, as in the engine; otherwise at once.
        static void Load(Entry entry)
        {
            if (PlayerLoopStandIn.InFrame) { s_Pending = entry; return; }
            LoadNow(entry);
        }

        internal static void ProcessPendingLoadStandIn()
        {
            var pending = s_Pending;
            s_Pending = null;
            if (pending != null) LoadNow(pending);
        }

        static void LoadNow(Entry entry)
        {
            PlayerLoopStandIn.EnsureInstalled();
            Lifecycle.DestroySceneObjects(false);
            s_Active = new Scene(entry.BuildIndex, entry.Name);
            Lifecycle.BeginDeferredWake();
            try { entry.Compose?.Invoke(); }
            catch (Exception e) { Debug.LogException(e); }
            finally { Lifecycle.EndDeferredWake(); }
        }
    }
}
