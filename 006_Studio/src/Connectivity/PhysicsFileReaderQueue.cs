/*
 * Runs queued file-read actions on one dedicated background thread, one at a time in the order
 * they were added. Enqueue only adds the action to the blocking collection, and Run consumes it on
 * the thread. An exception from one action is logged and does not stop the actions after it.
 * Dispose stops accepting new work; actions already queued still run, and then the thread's loop
 * ends.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;

namespace Studio.Connectivity
{
    /// <summary>
    /// Reads physics files one after another on a background thread, in the order they were asked for.
    /// </summary>
    public class PhysicsFileReaderQueue : IDisposable
    {
        private readonly BlockingCollection<Action> _work = new BlockingCollection<Action>();
        private readonly Thread _thread;

        public PhysicsFileReaderQueue()
        {
            // As a background thread it does not keep the process alive at exit.
            _thread = new Thread(Run) { IsBackground = true, Name = "Physics File Reader" };
            _thread.Start();
        }

        public void Enqueue(Action readFile)
        {
            // Once Dispose has been called, BlockingCollection.Add throws
            // InvalidOperationException.
            _work.Add(readFile);
        }

        private void Run()
        {
            // This blocks while the queue is empty and ends only after CompleteAdding has been
            // called and the queue has drained.
            foreach (Action readFile in _work.GetConsumingEnumerable())
            {
                try
                {
                    readFile();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        public void Dispose()
        {
            _work.CompleteAdding();
        }
    }
}
