// Stand-in machinery (no engine counterpart in this form): an element's scheduler, which starts scheduled items.
using System;

namespace UnityEngine.UIElements
{
    internal sealed class VisualElementScheduler : IVisualElementScheduler
    {
        readonly VisualElement _element;

        public VisualElementScheduler(VisualElement element)
        {
            _element = element;
        }

        public IVisualElementScheduledItem Execute(Action<TimerState> timerUpdateEvent)
        {
            var item = new ScheduledItem(_element, timerUpdateEvent);
            item.Resume();
            return item;
        }

        public IVisualElementScheduledItem Execute(Action updateEvent) => Execute(_ => updateEvent());
    }
}
