// Stand-in machinery (no engine counterpart in this form): a scheduled callback, run once from the player loop's
// Update after its delay, unless paused or stopped by its Until condition first.
using System;
using Cysharp.Threading.Tasks;
using Cysharp.Threading.Tasks.Internal;

namespace UnityEngine.UIElements
{
    internal sealed class ScheduledItem : IVisualElementScheduledItem
    {
        readonly Action<TimerState> _callback;
        long _start;
        long _delay;
        Func<bool> _until;
        int _generation;

        public ScheduledItem(VisualElement element, Action<TimerState> callback)
        {
            this.element = element;
            _callback = callback;
        }

        public VisualElement element { get; }

        public bool isActive { get; private set; }

        public void Resume()
        {
            if (isActive)
            {
                return;
            }
            isActive = true;
            _start = Environment.TickCount64;
            int generation = ++_generation;
            PlayerLoopRunner.Add(PlayerLoopTiming.Update, () => Step(generation));
        }

        public void Pause()
        {
            isActive = false;
            _generation++;
        }

        public IVisualElementScheduledItem StartingIn(long delayMs)
        {
            _delay = delayMs;
            return this;
        }

        public IVisualElementScheduledItem Until(Func<bool> stopCondition)
        {
            _until = stopCondition;
            return this;
        }

        // Returns true to stay queued.
        bool Step(int generation)
        {
            // Runs whether or not element is in a panel; Unity runs scheduled items only for
            // elements attached to a panel.
            if (generation != _generation || !isActive)
            {
                return false;
            }

            long now = Environment.TickCount64;
            if (now - _start < _delay)
            {
                return true;
            }

            isActive = false;
            if (_until == null || !_until())
            {
                _callback(new TimerState { start = _start, now = now });
            }
            return false;
        }
    }
}
