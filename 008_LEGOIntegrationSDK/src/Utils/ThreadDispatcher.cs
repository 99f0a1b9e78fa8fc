using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace LEGO.IntegrationSDK.Utils
{
    /// <summary>
    /// Needs an active instance in the scene, otherwise queued main-thread actions never run.
    /// </summary>
    public class ThreadDispatcher : MonoBehaviour
    {
        static List<Action> _queue = new List<Action>(8);

        private void Update()
        {
            lock (_queue)
            {
                // Actions run while the lock is held; one that calls RunOnMainThread adds to the
                // list being iterated, and it is then cleared; an exception from one action is
                // logged and the remaining actions still run.
                for (var i = 0; i < _queue.Count; i++)
                    try { _queue[i](); } catch (Exception e) { Debug.LogException(e); }
                _queue.Clear();
            }
        }

        /// <summary>
        /// Run action asynchronously in the background
        /// </summary>
        /// <param name="action">Action to perform</param>
        public static void RunAsync(Action action)
        {
            // Runs on a pool thread; Unity APIs must not be called from the action.
            ThreadPool.QueueUserWorkItem(o => action());
        }

        /// <summary>
        /// Run action with object asynchronously in the background
        /// </summary>
        /// <param name="action">Action to perform with the object</param>
        /// <param name="state">Object to pass to the Method delegate. Null is okay too.</param>
        public static void RunAsync(Action<object> action, object state)
        {
            ThreadPool.QueueUserWorkItem(o => action(o), state);
        }

        /// <summary>
        /// Sets action to be run in the main thread
        /// </summary>
        /// <param name="action">Action to perform in the main thread</param>
        public static void RunOnMainThread(Action action)
        {
            lock (_queue)
            {
                _queue.Add(action);
            }
        }
    }
}
