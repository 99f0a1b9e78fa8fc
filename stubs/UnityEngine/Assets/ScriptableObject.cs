// Stand-in for the engine's ScriptableObject: a plain data object; CreateInstance calls Awake and OnEnable if declared.
using System;
using System.Reflection;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var instance = (ScriptableObject)Activator.CreateInstance(type, true);
            instance.name = "";
            instance.CallStandIn("Awake");
            instance.CallStandIn("OnEnable");
            return instance;
        }

        internal override void OnDestroyedStandIn()
        {
            CallStandIn("OnDisable");
            CallStandIn("OnDestroy");
        }

        void CallStandIn(string methodName)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = GetType(); t != null && t != typeof(ScriptableObject); t = t.BaseType)
            {
                var m = t.GetMethod(methodName, flags, null, Type.EmptyTypes, null);
                if (m == null) continue;
                try { m.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null); }
                catch (Exception e) { Debug.LogException(e); }
                return;
            }
        }
    }
}
