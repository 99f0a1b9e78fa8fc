/*
 * Tells a cursor handler to switch to one given cursor state while the pointer is over the target
 * element. It switches back to the default state when the pointer leaves. In link mode only
 * link-tag hover events switch the cursor on, and both link-out and leaving the whole element
 * switch it back.
 */
using Studio.UI.Handler;
using UnityEngine.UIElements;

namespace Studio.UI.Manipulators
{
    /// <summary>
    /// Shows a cursor while the pointer is over the element (or over a link in its text), and the default cursor
    /// when it leaves.
    /// </summary>
    public class CursorManipulator<TState> : Manipulator
    {
        private readonly ICursorHandler<TState> _cursorHandler;
        private readonly TState _cursor;
        private readonly bool _onlyOnTextLink;

        public CursorManipulator(ICursorHandler<TState> cursorHandler, TState cursor, bool onlyOnTextLink)
        {
            _cursorHandler = cursorHandler;
            _cursor = cursor;
            _onlyOnTextLink = onlyOnTextLink;
        }

        protected override void RegisterCallbacksOnTarget()
        {
            // In link mode PointerEnterEvent is not registered, so the cursor changes only over
            // links in the element's text.
            if (_onlyOnTextLink)
            {
                target.RegisterCallback<PointerOverLinkTagEvent>(HandleEnter);
                target.RegisterCallback<PointerOutLinkTagEvent>(HandleLeave);
            }
            else
            {
                target.RegisterCallback<PointerEnterEvent>(HandleEnter);
            }

            // Leaving the element always resets the cursor in both modes, so the cursor is
            // restored even if no link-out event arrives.
            target.RegisterCallback<PointerLeaveEvent>(HandleLeave);
        }

        protected override void UnregisterCallbacksFromTarget()
        {
            // All four callbacks are removed without checking the mode, so one method covers both
            // registrations.
            target.UnregisterCallback<PointerOverLinkTagEvent>(HandleEnter);
            target.UnregisterCallback<PointerOutLinkTagEvent>(HandleLeave);
            target.UnregisterCallback<PointerEnterEvent>(HandleEnter);
            target.UnregisterCallback<PointerLeaveEvent>(HandleLeave);
        }

        private void HandleEnter(EventBase evt) => _cursorHandler.UpdateState(_cursor);

        /// <summary>
        /// Passes default(TState) as the state to return to.
        /// </summary>
        private void HandleLeave(EventBase evt) => _cursorHandler.UpdateState(default);
    }
}
