// Stand-in for the engine's AsyncOperation: a yieldable operation with isDone, progress and a completed event.
using System;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        Action<AsyncOperation> m_Completed;
        readonly object m_Gate = new object();

        public bool isDone { get; private set; }
        public float progress { get; protected internal set; }
        public int priority { get; set; }
        public bool allowSceneActivation { get; set; } = true;

        // Handlers added after completion run at once.
        public event Action<AsyncOperation> completed
        {
            add
            {
                bool runNow;
                lock (m_Gate)
                {
                    runNow = isDone;
                    if (!runNow) m_Completed += value;
                }
                if (runNow) value?.Invoke(this);
            }
            remove
            {
                lock (m_Gate) m_Completed -= value;
            }
        }

        /// <summary>Stand-in only: marks the operation done (progress 1) and raises completed once.</summary>
        protected internal void SetDone()
        {
            Action<AsyncOperation> handlers;
            lock (m_Gate)
            {
                if (isDone) return;
                isDone = true;
                progress = 1f;
                handlers = m_Completed;
                m_Completed = null;
            }
            try { handlers?.Invoke(this); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }
}
