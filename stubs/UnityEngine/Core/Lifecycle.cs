// Stand-in machinery (no engine counterpart): the object registry and the Awake/OnEnable/Start/Update/OnDisable/OnDestroy bookkeeping.
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static class Lifecycle
    {
        internal const int DontDestroyOnLoadHandle = -1;

        static readonly object s_Gate = new object();
        static readonly List<GameObject> s_GameObjects = new List<GameObject>();      // scene objects, creation order
        static readonly List<MonoBehaviour> s_Live = new List<MonoBehaviour>();       // awoken, sorted by (order, creation)
        static readonly List<MonoBehaviour> s_DeferredWake = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> s_PendingStart = new List<MonoBehaviour>();
        static readonly List<(Object obj, float due)> s_DestroyQueue = new List<(Object, float)>();
        static int s_NextCreationIndex;
        static MonoBehaviour[] s_Buffer = new MonoBehaviour[64];

        internal static int DeferDepth;                   // > 0 while a scene is composed: Awake waits
        [ThreadStatic] internal static bool CreatingAsset; // set while Resources builds a prefab template

        static LifecycleMethods Methods(MonoBehaviour mb) => mb.m_Methods ??= LifecycleMethods.For(mb.GetType());

        static int Compare(MonoBehaviour a, MonoBehaviour b)
        {
            int c = Methods(a).ExecutionOrder.CompareTo(Methods(b).ExecutionOrder);
            return c != 0 ? c : a.m_CreationIndex.CompareTo(b.m_CreationIndex);
        }

        // ---- registry ----

        internal static void RegisterGameObject(GameObject go)
        {
            if (go.m_IsAsset) return;
            lock (s_Gate) s_GameObjects.Add(go);
        }

        internal static List<GameObject> SceneGameObjects()
        {
            lock (s_Gate) return new List<GameObject>(s_GameObjects);
        }

        internal static Scene SceneOf(GameObject go)
        {
            if (go.m_IsAsset) return default;
            var root = go.transform.root.gameObject;
            return SceneManager.SceneFromHandle(root.m_SceneHandle);
        }

        internal static GameObject[] RootsOfScene(int handle)
        {
            var roots = new List<GameObject>();
            foreach (var go in SceneGameObjects())
                if (!go.m_Destroyed && go.transform.parent == null && go.m_SceneHandle == handle) roots.Add(go);
            return roots.ToArray();
        }

        internal static List<Object> FindObjects(Type type, bool includeInactive, bool firstOnly)
        {
            var result = new List<Object>();
            if (typeof(GameObject).IsAssignableFrom(type) || typeof(Component).IsAssignableFrom(type) || type.IsInterface)
            {
                foreach (var go in SceneGameObjects())
                {
                    if (go.m_Destroyed || (!includeInactive && !go.activeInHierarchy)) continue;
                    if (type.IsInstanceOfType(go)) result.Add(go);
                    foreach (var c in go.m_Components)
                        if (!c.m_Destroyed && type.IsInstanceOfType(c)) result.Add(c);
                    if (firstOnly && result.Count > 0) return result;
                }
                if (!type.IsInterface) return result;
            }
            foreach (var o in Object.AllLiveObjectsStandIn())
            {
                if (o is GameObject || o is Component || !type.IsInstanceOfType(o)) continue;
                result.Add(o);
                if (firstOnly) break;
            }
            return result;
        }

        // ---- waking ----

        internal static void OnComponentAdded(Component component)
        {
            component.m_CreationIndex = Interlocked.Increment(ref s_NextCreationIndex);
            if (!(component is MonoBehaviour mb) || component.gameObject.m_IsAsset) return;
            if (DeferDepth > 0) { s_DeferredWake.Add(mb); return; }
            if (mb.gameObject.activeInHierarchy) Wake(mb);
        }

        internal static void BeginDeferredWake() => DeferDepth++;

        internal static void EndDeferredWake()
        {
            if (--DeferDepth > 0) return;
            var batch = s_DeferredWake.ToArray();
            s_DeferredWake.Clear();
            Array.Sort(batch, Compare);
            foreach (var mb in batch)
                if (!mb.m_Destroyed && mb.gameObject.activeInHierarchy) Wake(mb);
        }

        static void Wake(MonoBehaviour mb)
        {
            if (mb.m_Awoken || mb.m_Destroyed) return;
            mb.m_Awoken = true;
            int at = s_Live.BinarySearch(mb, Comparer<MonoBehaviour>.Create(Compare));
            s_Live.Insert(at < 0 ? ~at : at, mb);
            LifecycleMethods.Call(mb, Methods(mb).Awake);
            if (!mb.m_Destroyed && mb.m_Enabled && mb.gameObject.activeInHierarchy) Enable(mb);
        }

        static void Enable(MonoBehaviour mb)
        {
            if (mb.m_EnabledState) return;
            mb.m_EnabledState = true;
            LifecycleMethods.Call(mb, Methods(mb).OnEnable);
            if (!mb.m_Started && !mb.m_StartQueued)
            {
                mb.m_StartQueued = true;
                s_PendingStart.Add(mb);
            }
        }

        static void Disable(MonoBehaviour mb)
        {
            if (!mb.m_EnabledState) return;
            mb.m_EnabledState = false;
            LifecycleMethods.Call(mb, Methods(mb).OnDisable);
        }

        internal static void OnEnabledChanged(Behaviour behaviour)
        {
            if (!(behaviour is MonoBehaviour mb) || !mb.m_Awoken || mb.m_Destroyed) return;
            if (mb.m_Enabled && mb.gameObject.activeInHierarchy) Enable(mb);
            else if (!mb.m_Enabled) Disable(mb);
        }

        internal static void OnActiveChanged(GameObject go, bool wasActiveInHierarchy)
        {
            if (go.m_IsAsset) return;
            bool now = go.activeInHierarchy;
            if (now == wasActiveInHierarchy) return;
            if (now) Activate(go);
            else Deactivate(go);
        }

        static void Activate(GameObject go)
        {
            foreach (var c in go.m_Components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || mb.m_Destroyed) continue;
                if (!mb.m_Awoken) { if (DeferDepth == 0) Wake(mb); }
                else if (mb.m_Enabled) Enable(mb);
            }
            foreach (var child in go.transform.m_Children.ToArray())
                if (child.gameObject.m_ActiveSelf) Activate(child.gameObject);
        }

        static void Deactivate(GameObject go)
        {
            foreach (var c in go.m_Components.ToArray())
            {
                if (!(c is MonoBehaviour mb)) continue;
                Disable(mb);
                CoroutineScheduler.StopAll(mb);
            }
            foreach (var child in go.transform.m_Children.ToArray())
                if (child.gameObject.m_ActiveSelf) Deactivate(child.gameObject);
        }

        // ---- per-frame phases ----

        internal static void RunStarts()
        {
            if (s_PendingStart.Count == 0) return;
            var batch = s_PendingStart.ToArray();
            s_PendingStart.Clear();
            Array.Sort(batch, Compare);
            foreach (var mb in batch)
            {
                mb.m_StartQueued = false;
                if (mb.m_Destroyed || mb.m_Started || !mb.m_EnabledState) continue; // re-queued when enabled again
                mb.m_Started = true;
                LifecycleMethods.Call(mb, Methods(mb).Start);
            }
        }

        internal static void RunUpdates(bool late)
        {
            int n = Snapshot();
            for (int i = 0; i < n; i++)
            {
                var mb = s_Buffer[i];
                s_Buffer[i] = null;
                if (mb.m_Destroyed || !mb.m_Started || !mb.m_EnabledState) continue;
                var m = late ? Methods(mb).LateUpdate : Methods(mb).Update;
                if (m != null) LifecycleMethods.Call(mb, m);
            }
        }

        // OnGUI of every started, enabled behaviour, for the event in Event.current.
        internal static void RunOnGUI()
        {
            int n = Snapshot();
            for (int i = 0; i < n; i++)
            {
                var mb = s_Buffer[i];
                s_Buffer[i] = null;
                if (mb.m_Destroyed || !mb.m_Started || !mb.m_EnabledState) continue;
                var m = Methods(mb).OnGUI;
                if (m != null) LifecycleMethods.Call(mb, m);
            }
        }

        static int Snapshot()
        {
            int n = s_Live.Count;
            if (s_Buffer.Length < n) s_Buffer = new MonoBehaviour[n * 2];
            s_Live.CopyTo(s_Buffer);
            return n;
        }

        internal static void CallApplicationQuit()
        {
            int n = Snapshot();
            var batch = new MonoBehaviour[n];
            Array.Copy(s_Buffer, batch, n);
            Array.Clear(s_Buffer, 0, n);
            foreach (var mb in batch)
                if (!mb.m_Destroyed) LifecycleMethods.Call(mb, Methods(mb).OnApplicationQuit);
        }

        // ---- destruction ----

        internal static void QueueDestroy(Object obj, float delay)
        {
            // Before the player loop has started, a destroy with no delay happens at once, while
            // Unity always defers Destroy until after the current Update loop.
            if (!PlayerLoopStandIn.HasStarted && delay <= 0f) { DestroyNow(obj); return; }
            lock (s_DestroyQueue)
            {
                if (delay <= 0f && obj.m_DestroyQueued) return;
                obj.m_DestroyQueued = true;
                s_DestroyQueue.Add((obj, Time.time + Math.Max(0f, delay)));
            }
        }

        internal static void ProcessDestroyQueue()
        {
            List<Object> due = null;
            lock (s_DestroyQueue)
            {
                for (int i = 0; i < s_DestroyQueue.Count; i++)
                {
                    if (s_DestroyQueue[i].due > Time.time) continue;
                    (due ??= new List<Object>()).Add(s_DestroyQueue[i].obj);
                    s_DestroyQueue.RemoveAt(i--);
                }
            }
            if (due == null) return;
            foreach (var obj in due) DestroyNow(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (Object.IsNullOrDestroyed(obj)) return;
            switch (obj)
            {
                case GameObject go:
                    DestroyGameObject(go);
                    break;
                case Transform _:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component c:
                    if (c is MonoBehaviour mb) { Disable(mb); CoroutineScheduler.StopAll(mb); CallOnDestroy(mb); }
                    c.gameObject?.DetachComponent(c);
                    MarkDestroyed(c);
                    break;
                default:
                    MarkDestroyed(obj);
                    break;
            }
        }

        static void DestroyGameObject(GameObject go)
        {
            var all = new List<GameObject>();
            Collect(go, all);
            foreach (var g in all)
                foreach (var c in g.m_Components.ToArray())
                    if (c is MonoBehaviour mb) { Disable(mb); CoroutineScheduler.StopAll(mb); }
            foreach (var g in all)
                foreach (var c in g.m_Components.ToArray())
                    if (c is MonoBehaviour mb) CallOnDestroy(mb);
            go.transform.DetachFromParentStandIn();
            foreach (var g in all)
            {
                foreach (var c in g.m_Components) MarkDestroyed(c);
                MarkDestroyed(g);
                lock (s_Gate) s_GameObjects.Remove(g);
            }
        }

        static void Collect(GameObject go, List<GameObject> into)
        {
            into.Add(go);
            foreach (var child in go.transform.m_Children) Collect(child.gameObject, into);
        }

        static void CallOnDestroy(MonoBehaviour mb)
        {
            if (mb.m_Destroyed) return;
            if (mb.m_Awoken) LifecycleMethods.Call(mb, Methods(mb).OnDestroy);
            s_Live.Remove(mb);
        }

        static void MarkDestroyed(Object obj)
        {
            if (obj.m_Destroyed) return;
            obj.m_Destroyed = true;
            try { obj.OnDestroyedStandIn(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        internal static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (Object.IsNullOrDestroyed(go) || go.m_IsAsset) return;
            go.transform.root.gameObject.m_SceneHandle = DontDestroyOnLoadHandle;
        }

        // Destroys the root objects of every scene except the kept ones (all of them when includeKept).
        // Last made first: the scene's context, which the host makes before the objects it injects, goes last.
        internal static void DestroySceneObjects(bool includeKept)
        {
            var gameObjects = SceneGameObjects();
            gameObjects.Reverse();
            foreach (var go in gameObjects)
                if (!go.m_Destroyed && go.transform.parent == null && (includeKept || go.m_SceneHandle != DontDestroyOnLoadHandle))
                    DestroyGameObject(go);
        }
    }
}
