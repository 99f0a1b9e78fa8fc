// Stand-in for the engine's IMGUI Event: the input event being handled by OnGUI (a key press or a mouse click).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Event
    {
        /// <summary>The event OnGUI is handling now; the host sets it.</summary>
        public static Event current { get; set; } = new Event();

        static readonly Queue<Event> s_Queued = new Queue<Event>();

        /// <summary>Stand-in only: queues an input event; the player loop's next frame hands it to OnGUI as current.</summary>
        public static void QueueStandIn(Event e)
        {
            lock (s_Queued) s_Queued.Enqueue(e);
        }

        internal static bool TryDequeueStandIn(out Event e)
        {
            lock (s_Queued) return s_Queued.TryDequeue(out e);
        }

        public EventType rawType { get; set; }

        public KeyCode keyCode { get; set; }

        public int button { get; set; }

        public EventModifiers modifiers { get; set; }
    }
}
