// Stand-in for UniTask's static factories (Delay, Yield, WhenAll, ...): frame-based on the loop thread, thread-pool based elsewhere.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks.Internal;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    // On the player-loop thread (while frames run) waits are pumped by frames; elsewhere (no loop on this thread, e.g.
    // unit tests) they fall back to the thread pool, so they never hang.
    public readonly partial struct UniTask
    {
        public static readonly UniTask CompletedTask = default;

        public static UniTask<T> FromResult<T>(T value) => new UniTask<T>(System.Threading.Tasks.Task.FromResult(value));
        public static UniTask FromException(Exception ex) => new UniTask(System.Threading.Tasks.Task.FromException(ex));
        public static UniTask<T> FromException<T>(Exception ex) => new UniTask<T>(System.Threading.Tasks.Task.FromException<T>(ex));

        public static UniTask FromCanceled(CancellationToken cancellationToken = default)
        {
            var source = new TaskCompletionSource();
            source.SetCanceled(cancellationToken);
            return new UniTask(source.Task);
        }

        public static UniTask<T> FromCanceled<T>(CancellationToken cancellationToken = default)
        {
            var source = new TaskCompletionSource<T>();
            source.SetCanceled(cancellationToken);
            return new UniTask<T>(source.Task);
        }

        // ---- frames ----

        public static UniTask Yield() => Yield(PlayerLoopTiming.Update, default);
        public static UniTask Yield(PlayerLoopTiming timing) => Yield(timing, default);
        public static UniTask Yield(CancellationToken cancellationToken) => Yield(PlayerLoopTiming.Update, cancellationToken);

        // Resumes at that timing of the next frame (on the thread pool when this thread runs no player loop).
        public static UniTask Yield(PlayerLoopTiming timing, CancellationToken cancellationToken) =>
            LoopWait(timing, null, cancellationToken, false);

        public static UniTask NextFrame() => NextFrame(PlayerLoopTiming.Update, default);
        public static UniTask NextFrame(CancellationToken cancellationToken) => NextFrame(PlayerLoopTiming.Update, cancellationToken);

        /// <summary>
        /// This behaves exactly like Yield here. In UniTask, NextFrame always waits for a later
        /// frame, while Yield may resume later in the same frame.
        /// </summary>
        public static UniTask NextFrame(PlayerLoopTiming timing, CancellationToken cancellationToken = default) =>
            LoopWait(timing, null, cancellationToken, false);

        // Resumes at the end of the current frame.
        public static UniTask WaitForEndOfFrame(CancellationToken cancellationToken = default) =>
            LoopWait(PlayerLoopTiming.PostLateUpdate, null, cancellationToken, true);

        // Completes once predicate returns true, checked once a frame (every few milliseconds without a loop).
        public static UniTask WaitUntil(Func<bool> predicate, PlayerLoopTiming timing = PlayerLoopTiming.Update,
            CancellationToken cancellationToken = default, bool cancelImmediately = false) =>
            LoopWait(timing, predicate ?? throw new ArgumentNullException(nameof(predicate)), cancellationToken, false);

        // ---- delays ----

        public static UniTask Delay(int millisecondsDelay, bool ignoreTimeScale = false, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update,
            CancellationToken cancellationToken = default, bool cancelImmediately = false) =>
            Delay(TimeSpan.FromMilliseconds(millisecondsDelay), ignoreTimeScale ? DelayType.UnscaledDeltaTime : DelayType.DeltaTime,
                delayTiming, cancellationToken);

        public static UniTask Delay(TimeSpan delayTimeSpan, bool ignoreTimeScale = false, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update,
            CancellationToken cancellationToken = default, bool cancelImmediately = false) =>
            Delay(delayTimeSpan, ignoreTimeScale ? DelayType.UnscaledDeltaTime : DelayType.DeltaTime, delayTiming, cancellationToken);

        /// <summary>
        /// Every Delay overload drops cancelImmediately. On the loop thread, a cancelled token is
        /// only noticed at the next pump. In UniTask, that flag cancels the wait as soon as the
        /// token fires.
        /// </summary>
        public static UniTask Delay(int millisecondsDelay, DelayType delayType, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update,
            CancellationToken cancellationToken = default, bool cancelImmediately = false) =>
            Delay(TimeSpan.FromMilliseconds(millisecondsDelay), delayType, delayTiming, cancellationToken);

        // On the loop thread the delay counts the chosen clock once a frame; elsewhere it is a Task.Delay.
        public static UniTask Delay(TimeSpan delayTimeSpan, DelayType delayType, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update,
            CancellationToken cancellationToken = default, bool cancelImmediately = false)
        {
            if (cancellationToken.IsCancellationRequested) return FromCanceled(cancellationToken);
            // A negative delay is clamped to zero here, whereas UniTask's Delay throws
            // ArgumentOutOfRangeException.
            if (delayTimeSpan < TimeSpan.Zero) delayTimeSpan = TimeSpan.Zero;
            // Off the loop thread, Task.Delay counts wall time. So DeltaTime delays ignore
            // Time.timeScale here, unlike in UniTask.
            if (!PlayerLoopRunner.IsLoopThread)
                return new UniTask(System.Threading.Tasks.Task.Delay(delayTimeSpan, cancellationToken));
            Func<double> clock;
            switch (delayType)
            {
                case DelayType.Realtime: clock = () => Time.RealtimeSecondsStandIn; break;
                case DelayType.UnscaledDeltaTime: clock = () => Time.unscaledTime; break;
                default: clock = () => Time.time; break;
            }
            double due = clock() + delayTimeSpan.TotalSeconds;
            return LoopWait(delayTiming, () => clock() >= due, cancellationToken, false);
        }

        // Queues a wait on the player loop (done when isDone returns true; null = at the first pump), or without a loop
        // on this thread, a thread-pool equivalent.
        static UniTask LoopWait(PlayerLoopTiming timing, Func<bool> isDone, CancellationToken cancellationToken, bool endOfFrame)
        {
            if (cancellationToken.IsCancellationRequested) return FromCanceled(cancellationToken);
            if (!PlayerLoopRunner.IsLoopThread)
                return new UniTask(isDone == null
                    ? System.Threading.Tasks.Task.Run(() => { }, cancellationToken)
                    : PollAsync(isDone, cancellationToken));

            var source = new TaskCompletionSource();
            Func<bool> step = () =>
            {
                if (cancellationToken.IsCancellationRequested) { source.TrySetCanceled(cancellationToken); return false; }
                try
                {
                    if (isDone != null && !isDone()) return true;
                }
                catch (Exception e)
                {
                    source.TrySetException(e);
                    return false;
                }
                source.TrySetResult();
                return false;
            };
            if (endOfFrame) PlayerLoopRunner.AddEndOfFrame(step);
            else PlayerLoopRunner.Add(timing, step);
            return new UniTask(source.Task);
        }

        static async Task PollAsync(Func<bool> isDone, CancellationToken cancellationToken)
        {
            while (true)
            {
                cancellationToken.ThrowIfCancellationRequested();
                if (isDone()) return;
                await System.Threading.Tasks.Task.Delay(5, cancellationToken).ConfigureAwait(false);
            }
        }

        // ---- combinators ----

        public static UniTask WhenAll(params UniTask[] tasks) => WhenAll((IEnumerable<UniTask>)tasks);

        public static UniTask WhenAll(IEnumerable<UniTask> tasks) =>
            new UniTask(System.Threading.Tasks.Task.WhenAll(tasks.Select(t => t.TaskStandIn).ToArray()));

        public static UniTask<T[]> WhenAll<T>(params UniTask<T>[] tasks) => WhenAll((IEnumerable<UniTask<T>>)tasks);

        public static UniTask<T[]> WhenAll<T>(IEnumerable<UniTask<T>> tasks) =>
            new UniTask<T[]>(System.Threading.Tasks.Task.WhenAll(tasks.Select(t => t.TaskStandIn).ToArray()));

        // ---- threads ----

        public static SwitchToThreadPoolAwaitable SwitchToThreadPool() => default;

        public static SwitchToMainThreadAwaitable SwitchToMainThread(CancellationToken cancellationToken = default) =>
            new SwitchToMainThreadAwaitable(cancellationToken);
    }
}
