// Stand-in for the engine's IMGUI Event: the input event being handled by OnGUI (a key press or a mouse click).
namespace UnityEngine
{
    public class Event
    {
        /// <summary>The event OnGUI is handling now; the host sets it.</summary>
        public static Event current { get; set; } = new Event();

        public EventType rawType { get; set; }

        public KeyCode keyCode { get; set; }

        public int button { get; set; }

        public EventModifiers modifiers { get; set; }
    }
}
