using UnityEngine;
using UnityEngine.UIElements;

namespace Script.Supports.Events
{
    /// <summary>
    /// A raw key press from the legacy input path, sent to the views.
    /// </summary>
    public class NGUIKeyDownEvent : EventBase<NGUIKeyDownEvent>
    {
        public KeyCode KeyCode { get; private set; }

        public static NGUIKeyDownEvent GetPooled(KeyCode keyCode)
        {
            var e = GetPooled();
            e.KeyCode = keyCode;
            return e;
        }
    }
}
