// Stand-in for the engine's Input: no devices; keys and mouse report what the host set (nothing pressed by default).
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; private set; }

        public static bool GetKey(KeyCode key)
        {
            lock (s_Held) return s_Held.Contains(key);
        }

        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);

        /// <summary>Stand-in only: presses or releases a key (KeyCode.Mouse0.. for mouse buttons).</summary>
        public static void SetKey(KeyCode key, bool held)
        {
            lock (s_Held)
            {
                if (held) s_Held.Add(key);
                else s_Held.Remove(key);
            }
        }

        /// <summary>Stand-in only: moves the reported mouse position (pixels, origin bottom-left).</summary>
        public static void SetMousePosition(Vector3 position) => mousePosition = position;
    }
}
