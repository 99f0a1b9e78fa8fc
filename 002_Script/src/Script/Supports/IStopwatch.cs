/*
 * Stopwatch abstraction mirroring the usual elapsed-time and start/stop members, with a Zenject
 * factory so instances can be injected and replaced.
 */
using Zenject;
using System;

namespace Script.Supports
{
    public interface IStopwatch
    {
        TimeSpan Elapsed { get; }
        long ElapsedMilliseconds { get; }
        long ElapsedTicks { get; }
        bool IsRunning { get; }
        void Reset();
        void Start();
        void Stop();
        void Restart();

        public class Factory : PlaceholderFactory<IStopwatch>
        {
        }
    }
}
