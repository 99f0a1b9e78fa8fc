// Stand-in machinery (no engine counterpart): per-type cache of the lifecycle methods a MonoBehaviour declares.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Reflection;

namespace UnityEngine
{
    internal sealed class LifecycleMethods
    {
        static readonly ConcurrentDictionary<Type, LifecycleMethods> s_Cache = new ConcurrentDictionary<Type, LifecycleMethods>();

        public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy, OnApplicationQuit, OnGUI;
        public int ExecutionOrder;

        public static LifecycleMethods For(Type type) => s_Cache.GetOrAdd(type, Build);

        static LifecycleMethods Build(Type type)
        {
            var order = (DefaultExecutionOrderAttribute)Attribute.GetCustomAttribute(type, typeof(DefaultExecutionOrderAttribute), true);
            return new LifecycleMethods
            {
                Awake = Find(type, "Awake"),
                OnEnable = Find(type, "OnEnable"),
                Start = Find(type, "Start"),
                Update = Find(type, "Update"),
                LateUpdate = Find(type, "LateUpdate"),
                OnDisable = Find(type, "OnDisable"),
                OnDestroy = Find(type, "OnDestroy"),
                OnApplicationQuit = Find(type, "OnApplicationQuit"),
                OnGUI = Find(type, "OnGUI"),
                ExecutionOrder = order?.order ?? 0
            };
        }

        // The most derived parameterless instance method of that name, of any access, below MonoBehaviour.
        static MethodInfo Find(Type type, string name)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            {
                var m = t.GetMethod(name, flags, null, Type.EmptyTypes, null);
                if (m != null && !m.IsGenericMethodDefinition) return m;
            }
            return null;
        }

        // Calls the method; exceptions are logged, as the engine does. A Start that returns IEnumerator becomes a coroutine.
        public static void Call(MonoBehaviour target, MethodInfo method)
        {
            if (method == null) return;
            try
            {
                var result = method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, null, null);
                // Any method passed here that returns an IEnumerator is started as a coroutine,
                // not only Start; Unity lets Start be a coroutine, but for Update and the other
                // per-frame messages it reports a script error instead.
                if (result is IEnumerator routine) target.StartCoroutine(routine);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
