// Stand-in machinery (no engine counterpart): the loop thread's SynchronizationContext; posted callbacks run during RunFrame.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace UnityEngine
{
    internal sealed class PlayerLoopSynchronizationContext : SynchronizationContext
    {
        readonly ConcurrentQueue<(SendOrPostCallback callback, object state)> m_Queue = new ConcurrentQueue<(SendOrPostCallback, object)>();
        int m_ThreadId;

        internal PlayerLoopSynchronizationContext(int threadId)
        {
            m_ThreadId = threadId;
        }

        // A later RunFrame from another thread (e.g. a test runner's) moves the loop there.
        internal void Rebind(int threadId) => m_ThreadId = threadId;

        internal bool IsEmpty => m_Queue.IsEmpty;

        internal bool IsLoopThread => Environment.CurrentManagedThreadId == m_ThreadId;

        public override void Post(SendOrPostCallback d, object state) => m_Queue.Enqueue((d, state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsLoopThread) { d(state); return; }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(s =>
                {
                    try { d(s); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                }, state);
                done.Wait();
            }
            if (error != null) throw new InvalidOperationException("Send callback failed on the player loop thread.", error);
        }

        public override SynchronizationContext CreateCopy() => this;

        // Runs the callbacks queued so far (not those they queue); exceptions are logged.
        internal void Drain()
        {
            int n = m_Queue.Count;
            while (n-- > 0 && m_Queue.TryDequeue(out var item))
            {
                try { item.callback(item.state); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}
