// Stand-in for the engine's player loop (stand-in only; engine code never calls it): the host runs frames with it.
using System;
using System.Diagnostics;
using System.Threading;
using Cysharp.Threading.Tasks;
using Cysharp.Threading.Tasks.Internal;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class PlayerLoopStandIn
    {
        static PlayerLoopSynchronizationContext s_Context;
        static bool s_InFrame;
        static bool s_InRun;
        static long s_LastFrameTicks;

        internal static bool HasStarted { get; private set; }
        internal static bool InFrame => s_InFrame;
        internal static PlayerLoopSynchronizationContext Context => s_Context;
        internal static bool IsLoopThread => s_Context != null && s_Context.IsLoopThread;

        // Frames are coming: inside Run, or a frame was run by hand within the last second.
        internal static bool IsActive => s_Context != null &&
            (s_InRun || Environment.TickCount64 - Interlocked.Read(ref s_LastFrameTicks) < 1000);

        // Makes the calling thread the loop thread and installs the loop's SynchronizationContext on it.
        internal static void EnsureInstalled()
        {
            int id = Environment.CurrentManagedThreadId;
            if (s_Context == null) s_Context = new PlayerLoopSynchronizationContext(id);
            else if (!s_Context.IsLoopThread) s_Context.Rebind(id);
            if (SynchronizationContext.Current != s_Context) SynchronizationContext.SetSynchronizationContext(s_Context);
        }

        /// <summary>
        /// Runs one frame: Start for new components, Update, coroutines, LateUpdate, OnGUI for queued input events, end of frame, deferred destroys,
        /// with queued UniTask work at each PlayerLoopTiming and posted continuations in between; advances Time.
        /// Returns false once Application.Quit was called.
        /// </summary>
        public static bool RunFrame()
        {
            EnsureInstalled();
            HasStarted = true;
            s_InFrame = true;
            Interlocked.Exchange(ref s_LastFrameTicks, Environment.TickCount64);
            try
            {
                Time.BeginFrameStandIn();
                s_Context.Drain();
                Pump(PlayerLoopTiming.Initialization, PlayerLoopTiming.LastInitialization,
                     PlayerLoopTiming.EarlyUpdate, PlayerLoopTiming.LastEarlyUpdate,
                     PlayerLoopTiming.FixedUpdate, PlayerLoopTiming.LastFixedUpdate,
                     PlayerLoopTiming.PreUpdate, PlayerLoopTiming.LastPreUpdate);
                Lifecycle.RunStarts();
                Pump(PlayerLoopTiming.Update);
                Lifecycle.RunUpdates(false);
                CoroutineScheduler.Pump(false);
                Pump(PlayerLoopTiming.LastUpdate, PlayerLoopTiming.PreLateUpdate);
                Lifecycle.RunUpdates(true);
                Pump(PlayerLoopTiming.LastPreLateUpdate, PlayerLoopTiming.PostLateUpdate);
                CoroutineScheduler.Pump(true);
                // Queued input events go to OnGUI one by one, as Event.current.
                while (Event.TryDequeueStandIn(out var input))
                {
                    Event.current = input;
                    Lifecycle.RunOnGUI();
                    Event.current = new Event();
                }
                PlayerLoopRunner.PumpEndOfFrame();
                s_Context.Drain();
                Pump(PlayerLoopTiming.LastPostLateUpdate);
                Lifecycle.ProcessDestroyQueue();
                Pump(PlayerLoopTiming.TimeUpdate, PlayerLoopTiming.LastTimeUpdate);
            }
            finally
            {
                s_InFrame = false;
            }
            SceneManager.ProcessPendingLoadStandIn();
            return !Application.QuitRequestedStandIn;
        }

        static void Pump(params PlayerLoopTiming[] timings)
        {
            foreach (var timing in timings)
            {
                PlayerLoopRunner.Pump(timing);
                s_Context.Drain();
            }
        }

        /// <summary>
        /// No async UniTask method is pending, and no queued UniTask work, posted continuation or coroutine is left.
        /// </summary>
        public static bool IsIdle => PendingAsync.Count == 0 && PlayerLoopRunner.IsEmpty && CoroutineScheduler.IsEmpty &&
                                     (s_Context == null || s_Context.IsEmpty);

        /// <summary>
        /// Runs frames (about frameMilliseconds apart) until Application.Quit is called and not cancelled from
        /// OnApplicationQuit, or maxFrames have run, or (idleFrames > 0) the loop was idle for idleFrames frames in a row. In the
        /// last two cases it asks to quit as the engine does when the window closes: it calls OnApplicationQuit, and if that
        /// cancels the quit, it keeps running frames (up to quitFrames) until the program calls Application.Quit and lets it
        /// through. Then it saves PlayerPrefs and destroys every object (OnDisable, OnDestroy).
        /// </summary>
        public static void Run(int maxFrames = int.MaxValue, int frameMilliseconds = 16, int idleFrames = 0, int quitFrames = 600)
        {
            EnsureInstalled();
            s_InRun = true;
            try
            {
                if (!RunFrames(maxFrames, frameMilliseconds, idleFrames))
                {
                    Lifecycle.CallApplicationQuit();
                    if (Application.TakeQuitCancelledStandIn() && !RunFrames(quitFrames, frameMilliseconds, 0))
                        Debug.LogWarning("The program did not quit within " + quitFrames + " frames of being asked to.");
                }
            }
            finally
            {
                s_InRun = false;
                Interlocked.Exchange(ref s_LastFrameTicks, 0);
            }
            Shutdown();
        }

        // Returns whether OnApplicationQuit has been called (for a quit that was not cancelled).
        static bool RunFrames(int maxFrames, int frameMilliseconds, int idleFrames)
        {
            var clock = Stopwatch.StartNew();
            int idle = 0;
            for (int frame = 0; frame < maxFrames; frame++)
            {
                var start = clock.Elapsed.TotalMilliseconds;
                RunFrame();
                if (Application.QuitRequestedStandIn)
                {
                    Lifecycle.CallApplicationQuit();
                    if (!Application.TakeQuitCancelledStandIn()) return true;
                }
                idle = IsIdle ? idle + 1 : 0;
                if (idleFrames > 0 && idle >= idleFrames) return false;
                int remaining = (int)(frameMilliseconds - (clock.Elapsed.TotalMilliseconds - start));
                if (remaining > 0) Thread.Sleep(remaining);
            }
            return false;
        }

        static void Shutdown()
        {
            try { PlayerPrefs.Save(); }
            catch (Exception e) { Debug.LogException(e); }
            Lifecycle.DestroySceneObjects(true);
            s_Context.Drain();
            Application.ResetQuitStandIn();
        }
    }
}
