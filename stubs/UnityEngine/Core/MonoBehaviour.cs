// Stand-in for the engine's MonoBehaviour: lifecycle run by the stand-in player loop; coroutines; no rendering.
using System;
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        // Lifecycle state, driven by Lifecycle.
        internal bool m_Awoken;
        internal bool m_EnabledState;   // OnEnable called and OnDisable not yet
        internal bool m_Started;
        internal bool m_StartQueued;
        internal LifecycleMethods m_Methods;

        internal override void ResetAfterCloneStandIn()
        {
            base.ResetAfterCloneStandIn();
            m_Awoken = m_EnabledState = m_Started = m_StartQueued = false;
        }

        public Coroutine StartCoroutine(IEnumerator routine) => CoroutineScheduler.Start(this, routine, null);

        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);

        public Coroutine StartCoroutine(string methodName, object value)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (var m in t.GetMethods(flags))
                {
                    if (m.Name != methodName || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType)) continue;
                    var ps = m.GetParameters();
                    if (ps.Length > 1) continue;
                    var routine = (IEnumerator)m.Invoke(this, BindingFlags.DoNotWrapExceptions, null, ps.Length == 0 ? null : new[] { value }, null);
                    return CoroutineScheduler.Start(this, routine, methodName);
                }
            }
            Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
            return null;
        }

        public void StopCoroutine(Coroutine routine) => CoroutineScheduler.Stop(this, routine);
        public void StopCoroutine(IEnumerator routine) => CoroutineScheduler.Stop(this, routine);
        public void StopCoroutine(string methodName) => CoroutineScheduler.Stop(this, methodName);
        public void StopAllCoroutines() => CoroutineScheduler.StopAll(this);
    }
}
