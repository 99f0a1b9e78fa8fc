// Stand-in for UnityEngine.UIElements.KeyDownEvent: a key was pressed while an element had focus.
namespace UnityEngine.UIElements
{
    public class KeyDownEvent : EventBase<KeyDownEvent>
    {
        public KeyCode keyCode { get; set; }

        public char character { get; set; }

        public EventModifiers modifiers { get; set; }

        public static KeyDownEvent GetPooled(char c, KeyCode keyCode, EventModifiers modifiers)
        {
            var e = GetPooled();
            e.character = c;
            e.keyCode = keyCode;
            e.modifiers = modifiers;
            return e;
        }
    }
}
