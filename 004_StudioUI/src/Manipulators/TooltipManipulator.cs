/*
 * Shows a tooltip through a tooltip handler once the pointer has stayed over the element for a
 * delay. Entering schedules Show on the target's scheduler and keeps the handle in _pending.
 * Leaving, pressing (unless clicks are allowed), disabling and detaching all go through Hide. Hide
 * cancels any pending show. _isShown makes sure HideTooltip is called only after a matching
 * ShowTooltip.
 */
using System;
using Studio.UI.Handler;
using UnityEngine.UIElements;

namespace Studio.UI.Manipulators
{
    /// <summary>
    /// Shows the tooltip after the pointer has rested on the element for the delay, and hides it when the pointer
    /// leaves (or, unless clicks are allowed, when the element is pressed).
    /// </summary>
    public class TooltipManipulator<T> : Manipulator where T : ITooltipData
    {
        private readonly ITooltipHandler<T> _tooltipHandler;
        private readonly float _timeDelay;
        private readonly bool _allowClick;
        /// <summary>
        /// The scheduled Show that has not yet run; it is null once Show has run or Hide has
        /// cancelled it.
        /// </summary>
        private IVisualElementScheduledItem _pending;
        /// <summary>
        /// True only between a ShowTooltip call and its matching HideTooltip.
        /// </summary>
        private bool _isShown;
        private bool _enabled = true;

        public TooltipManipulator(ITooltipHandler<T> tooltipHandler, T tooltipData, float timeDelay, bool allowClick)
        {
            _tooltipHandler = tooltipHandler;
            TooltipData = tooltipData;
            _timeDelay = timeDelay;
            _allowClick = allowClick;
        }

        public T TooltipData { get; set; }

        /// <summary>
        /// A disabled manipulator shows nothing, and hides its tooltip if shown.
        /// </summary>
        public bool Enabled
        {
            get => _enabled;
            set
            {
                _enabled = value;
                if (!value)
                {
                    Hide();
                }
            }
        }

        protected override void RegisterCallbacksOnTarget()
        {
            target.RegisterCallback<PointerEnterEvent>(HandlePointerEnter);
            target.RegisterCallback<PointerLeaveEvent>(HandlePointerLeave);
            target.RegisterCallback<PointerDownEvent>(HandlePointerDown);
        }

        protected override void UnregisterCallbacksFromTarget()
        {
            // Hides before unregistering, so detaching the manipulator never leaves a tooltip on
            // screen or a show still queued.
            Hide();
            target.UnregisterCallback<PointerEnterEvent>(HandlePointerEnter);
            target.UnregisterCallback<PointerLeaveEvent>(HandlePointerLeave);
            target.UnregisterCallback<PointerDownEvent>(HandlePointerDown);
        }

        private void HandlePointerEnter(PointerEnterEvent evt)
        {
            if (!_enabled)
            {
                return;
            }

            // Pausing the earlier schedule restarts the delay on each entry, so only one show is
            // ever pending.
            _pending?.Pause();
            // The delay is in seconds and is converted to milliseconds after negatives are clamped
            // to 0; 0.75 gives 750 ms, and -1 shows on the next scheduler tick.
            _pending = target.schedule.Execute(Show).StartingIn((long)(Math.Max(0f, _timeDelay) * 1000f));
        }

        private void HandlePointerLeave(PointerLeaveEvent evt) => Hide();

        private void HandlePointerDown(PointerDownEvent evt)
        {
            if (!_allowClick)
            {
                Hide();
            }
        }

        private void Show()
        {
            // The item has run, so it is dropped before the check in case Hide runs later.
            _pending = null;
            // Re-checks the state because the manipulator may have been disabled or detached
            // during the delay; the target's tooltip text is passed along with the data.
            if (_enabled && target != null)
            {
                _isShown = true;
                _tooltipHandler.ShowTooltip(TooltipData, target.tooltip);
            }
        }

        private void Hide()
        {
            // Cancels a show that has not fired yet, so leaving before the delay ends shows
            // nothing.
            _pending?.Pause();
            _pending = null;
            if (_isShown)
            {
                _isShown = false;
                _tooltipHandler.HideTooltip();
            }
        }
    }
}
