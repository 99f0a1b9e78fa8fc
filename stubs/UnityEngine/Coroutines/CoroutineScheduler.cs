// Stand-in machinery (no engine counterpart): runs coroutines; stepped by the stand-in player loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace UnityEngine
{
    internal static class CoroutineScheduler
    {
        internal enum WaitKind { NextFrame, Seconds, EndOfFrame, Object }

        static readonly List<Coroutine> s_Running = new List<Coroutine>();

        internal static bool IsEmpty => s_Running.Count == 0;

        // Runs the coroutine at once up to its first yield, as the engine does.
        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (Object.IsNullOrDestroyed(owner) || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + owner?.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(owner, routine, methodName);
            s_Running.Add(co);
            Step(co);
            return co;
        }

        internal static void Stop(MonoBehaviour owner, Coroutine co)
        {
            if (co != null && co.m_Owner == owner) Finish(co);
        }

        internal static void Stop(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var co in s_Running.ToArray())
                if (co.m_Owner == owner && co.m_Routine == routine) Finish(co);
        }

        internal static void Stop(MonoBehaviour owner, string methodName)
        {
            foreach (var co in s_Running.ToArray())
                if (co.m_Owner == owner && co.m_MethodName == methodName) Finish(co);
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            for (int i = s_Running.Count - 1; i >= 0; i--)
                if (i < s_Running.Count && ReferenceEquals(s_Running[i].m_Owner, owner)) Finish(s_Running[i]);
        }

        static void Finish(Coroutine co)
        {
            co.m_Done = true;
            co.m_Stack.Clear();
            s_Running.Remove(co);
        }

        // Resumes the coroutines whose wait is over; endOfFrame selects the WaitForEndOfFrame ones.
        internal static void Pump(bool endOfFrame)
        {
            foreach (var co in s_Running.ToArray())
            {
                if (co.m_Done) continue;
                if (Object.IsNullOrDestroyed(co.m_Owner) || !co.m_Owner.gameObject.activeInHierarchy) { Finish(co); continue; }
                if (Ready(co, endOfFrame)) Step(co);
            }
        }

        static bool Ready(Coroutine co, bool endOfFrame)
        {
            switch (co.m_Wait)
            {
                case WaitKind.EndOfFrame: return endOfFrame;
                case WaitKind.NextFrame: return !endOfFrame && Time.frameCount >= co.m_ResumeFrame;
                case WaitKind.Seconds: return !endOfFrame && Time.frameCount >= co.m_ResumeFrame && Time.time >= co.m_ResumeTime;
                default:
                    if (endOfFrame) return false;
                    switch (co.m_WaitFor)
                    {
                        case Coroutine other: return other.m_Done;
                        case AsyncOperation op: return op.isDone;
                        // Yielding a Task waits here until it completes; Unity treats a yielded
                        // Task like any other unknown object and resumes on the next frame.
                        case Task task: return task.IsCompleted;
                        default: return true;
                    }
            }
        }

        static void Step(Coroutine co)
        {
            while (!co.m_Done)
            {
                var top = co.m_Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Finish(co); return; }
                if (co.m_Done) return;
                if (!moved)
                {
                    co.m_Stack.Pop();
                    if (co.m_Stack.Count == 0) { Finish(co); return; }
                    continue;
                }
                var yielded = top.Current;
                co.m_ResumeFrame = Time.frameCount + 1;
                switch (yielded)
                {
                    case null:
                        co.m_Wait = WaitKind.NextFrame;
                        return;
                    case WaitForSeconds w:
                        co.m_Wait = WaitKind.Seconds;
                        co.m_ResumeTime = Time.time + w.m_Seconds;
                        return;
                    case WaitForEndOfFrame _:
                        co.m_Wait = WaitKind.EndOfFrame;
                        return;
                    case Coroutine other when !other.m_Done:
                    case AsyncOperation op when !op.isDone:
                    case Task task when !task.IsCompleted:
                        co.m_Wait = WaitKind.Object;
                        co.m_WaitFor = yielded;
                        return;
                    case Coroutine _:
                    case AsyncOperation _:
                    case Task _:
                        continue;
                    case IEnumerator nested:
                        co.m_Stack.Push(nested);
                        continue;
                    default:
                        // Every other yielded value resumes on the next frame; Unity instead
                        // resumes a WaitForFixedUpdate after the next physics step.
                        co.m_Wait = WaitKind.NextFrame;
                        return;
                }
            }
        }
    }
}
