using Script.Supports.Events;
using Studio.DataModel.Preferences.DataTypes;
using Studio.UI;
using Studio.UI.Services;
using UnityEngine;

namespace Script.UI_Script.Toolkit
{
    /// <inheritdoc />
    public class StudioViewBase : ViewBase
    {
        /// <inheritdoc />
        public StudioViewBase(IViewRoot viewRoot) : base(viewRoot) { }

        /// <inheritdoc />
        public override bool HandleCustomEvent<T>(T evt)
        {
            // The base view gets the first chance at every event; once it handles one, the Studio
            // checks are skipped.
            if (base.HandleCustomEvent(evt))
            {
                return true;
            }

            if (evt is StudioKeyboardShortcutEvent keyboardEvent)
            {
                // With BlockKeyEvents set, a shortcut is reported as handled even when this view
                // ignored it, so parent views never receive it.
                if (HandleKeyboardShortcutEvent(keyboardEvent.Value) || BlockKeyEvents)
                {
                    return true;
                }
            }
            else if (evt is NGUIKeyDownEvent)
            {
                // Raw key-down events are consumed while a text field has focus, so typing does
                // not reach parent views.
                return IsTextFieldFocused || BlockKeyEvents;
            }

            return false;
        }

        /// <summary>
        /// Flag to block StudioKeyboardShortcutEvents of the given key/modifier combination by not passing them on to parent views, so the StudioController.
        /// </summary>
        protected virtual bool BlockKeyEvents { get; }

        /// <summary>
        /// Implement handling of keyboard shortcuts here.
        /// </summary>
        /// <param name="evt">Keyboard shortcut event</param>
        /// <returns>True if the shortcut is handled in this view, false otherwise</returns>
        protected virtual bool HandleKeyboardShortcutEvent(KeyboardShortcutItemT evt) => IsTextFieldFocused;
    }
}
