using Studio.DataModel.Preferences.DataTypes;
using UnityEngine.UIElements;

namespace Script.Supports.Events
{
    /// <summary>
    /// A pressed key combination that maps to a Studio command, sent to the views.
    /// </summary>
    public class StudioKeyboardShortcutEvent : EventBase<StudioKeyboardShortcutEvent>
    {
        public KeyboardShortcutItemT Value { get; private set; }

        public static StudioKeyboardShortcutEvent GetPooled(KeyboardShortcutItemT value)
        {
            var e = GetPooled();
            e.Value = value;
            return e;
        }
    }
}
