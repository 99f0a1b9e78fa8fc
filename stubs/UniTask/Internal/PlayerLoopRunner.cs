// Stand-in machinery (no UniTask counterpart in this form): per-timing queues of waiting work, pumped by PlayerLoopStandIn.RunFrame.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace Cysharp.Threading.Tasks.Internal
{
    internal static class PlayerLoopRunner
    {
        sealed class Item
        {
            public Func<bool> Step;   // returns true to stay queued
            public int AddedFrame;
            public bool SameFrame;    // may run in the frame it was added in (end of frame)
        }

        const int TimingCount = 16;
        const int EndOfFrameIndex = TimingCount;
        static readonly ConcurrentQueue<Item>[] s_Incoming = new ConcurrentQueue<Item>[TimingCount + 1];
        static readonly List<Item>[] s_Lists = new List<Item>[TimingCount + 1];

        static PlayerLoopRunner()
        {
            for (int i = 0; i <= TimingCount; i++)
            {
                s_Incoming[i] = new ConcurrentQueue<Item>();
                s_Lists[i] = new List<Item>();
            }
        }

        // True when running on the player-loop thread, under its context, while frames are coming: work queued here is
        // pumped by the next frames. Otherwise callers use thread-pool equivalents (whose awaits still resume through
        // the current context, if any).
        internal static bool IsLoopThread =>
            PlayerLoopStandIn.IsLoopThread && SynchronizationContext.Current == PlayerLoopStandIn.Context && PlayerLoopStandIn.IsActive;

        internal static void Add(PlayerLoopTiming timing, Func<bool> step) => Enqueue((int)timing, step, false);

        internal static void AddEndOfFrame(Func<bool> step) => Enqueue(EndOfFrameIndex, step, true);

        static void Enqueue(int index, Func<bool> step, bool sameFrame)
        {
            if (index < 0 || index >= TimingCount) index = (int)PlayerLoopTiming.Update;
            s_Incoming[sameFrame ? EndOfFrameIndex : index].Enqueue(new Item { Step = step, AddedFrame = Time.frameCount, SameFrame = sameFrame });
        }

        internal static void Pump(PlayerLoopTiming timing) => Run((int)timing);

        internal static bool IsEmpty => Array.TrueForAll(s_Lists, l => l.Count == 0) && Array.TrueForAll(s_Incoming, q => q.IsEmpty);

        internal static void PumpEndOfFrame() => Run(EndOfFrameIndex);

        static void Run(int index)
        {
            var list = s_Lists[index];
            var incoming = s_Incoming[index];
            while (incoming.TryDequeue(out var added)) list.Add(added);
            if (list.Count == 0) return;

            int frame = Time.frameCount;
            var batch = list.ToArray();
            list.Clear();
            foreach (var item in batch)
            {
                if (!item.SameFrame && item.AddedFrame >= frame) { list.Add(item); continue; }
                bool keep;
                try { keep = item.Step(); }
                catch (Exception e) { Debug.LogException(e); keep = false; }
                if (keep) list.Add(item);
            }
        }
    }
}
