// Stand-in for the engine's Object: identity, name, destroy/instantiate/find; destroyed objects compare equal to null.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;

namespace UnityEngine
{
    public class Object
    {
        static int s_NextInstanceId;
        static readonly object s_Marker = new object();
        // Every live Object, weakly held (for Resources.FindObjectsOfTypeAll and FindObjectsOfType of non-components).
        static readonly ConditionalWeakTable<Object, object> s_AllObjects = new ConditionalWeakTable<Object, object>();

        int m_InstanceId;
        string m_Name = "";
        internal bool m_Destroyed;
        internal bool m_DestroyQueued;

        public Object()
        {
            // Every object here gets the next positive ID from one shared counter, whereas Unity
            // gives objects created at runtime negative instance IDs.
            m_InstanceId = Interlocked.Increment(ref s_NextInstanceId);
            s_AllObjects.AddOrUpdate(this, s_Marker);
        }

        public string name
        {
            get => GetNameStandIn();
            set => SetNameStandIn(value);
        }

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() => m_InstanceId;

        internal virtual string GetNameStandIn() => m_Name;
        internal virtual void SetNameStandIn(string value) => m_Name = value ?? "";

        // Called once when the object is destroyed (after the engine-side callbacks); subclasses free their own state.
        internal virtual void OnDestroyedStandIn() { }

        // Copies this object for Instantiate; subclasses reset their runtime state in ResetAfterCloneStandIn.
        internal Object ShallowCloneStandIn()
        {
            var copy = (Object)MemberwiseClone();
            copy.m_InstanceId = Interlocked.Increment(ref s_NextInstanceId);
            copy.m_Destroyed = false;
            copy.m_DestroyQueued = false;
            s_AllObjects.AddOrUpdate(copy, s_Marker);
            copy.ResetAfterCloneStandIn();
            return copy;
        }

        internal virtual void ResetAfterCloneStandIn() { }

        internal static IEnumerable<Object> AllLiveObjectsStandIn()
        {
            var result = new List<Object>();
            foreach (var pair in (IEnumerable<KeyValuePair<Object, object>>)s_AllObjects)
                if (!pair.Key.m_Destroyed) result.Add(pair.Key);
            result.Sort((a, b) => a.m_InstanceId.CompareTo(b.m_InstanceId));
            return result;
        }

        internal static bool IsNullOrDestroyed(Object o) => ReferenceEquals(o, null) || o.m_Destroyed;

        public static implicit operator bool(Object exists) => !IsNullOrDestroyed(exists);

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = IsNullOrDestroyed(x), yNull = IsNullOrDestroyed(y);
            if (xNull || yNull) return xNull && yNull;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        public override bool Equals(object other)
        {
            if (other == null) return m_Destroyed;
            return other is Object o && this == o;
        }

        public override int GetHashCode() => m_InstanceId;

        public override string ToString() => name + " (" + GetType().FullName + ")";

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (IsNullOrDestroyed(obj)) return;
            Lifecycle.QueueDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (IsNullOrDestroyed(obj)) return;
            Lifecycle.DestroyNow(obj);
        }

        /// <summary>
        /// allowDestroyingAssets is ignored and the object is always destroyed; Unity refuses to
        /// destroy an asset unless this argument is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) => DestroyImmediate(obj);

        public static void DontDestroyOnLoad(Object target) => Lifecycle.DontDestroyOnLoad(target);

        public static Object Instantiate(Object original) => ObjectCloner.Clone(original, null, true);

        public static Object Instantiate(Object original, Transform parent) => ObjectCloner.Clone(original, parent, false);

        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) =>
            ObjectCloner.Clone(original, parent, instantiateInWorldSpace);

        public static T Instantiate<T>(T original) where T : Object => (T)ObjectCloner.Clone(original, null, true);

        public static T Instantiate<T>(T original, Transform parent) where T : Object =>
            (T)ObjectCloner.Clone(original, parent, false);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
            (T)ObjectCloner.Clone(original, parent, worldPositionStays);

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var found = FindObjectsOfType(typeof(T));
            var result = new T[found.Length];
            for (int i = 0; i < found.Length; i++) result[i] = (T)found[i];
            return result;
        }

        public static Object FindObjectOfType(Type type)
        {
            var all = Lifecycle.FindObjects(type, false, true);
            return all.Count > 0 ? all[0] : null;
        }

        public static Object[] FindObjectsOfType(Type type) => Lifecycle.FindObjects(type, false, false).ToArray();
    }
}
