// Stand-in for UnityEngine.UIElements.EventBase: an event with its target, phase and propagation flags.
using System;

namespace UnityEngine.UIElements
{
    public abstract class EventBase : IDisposable
    {
        public IEventHandler target { get; set; }

        public IEventHandler currentTarget { get; internal set; }

        public PropagationPhase propagationPhase { get; internal set; }

        /// <summary>Stand-in only: whether the event goes up to the ancestors after the target.</summary>
        public virtual bool bubbles => true;

        /// <summary>Stand-in only: whether the ancestors' trickle-down callbacks see the event first.</summary>
        public virtual bool tricklesDown => true;

        public bool isPropagationStopped { get; private set; }

        public bool isImmediatePropagationStopped { get; private set; }

        public bool isDefaultPrevented { get; private set; }

        public void StopPropagation() => isPropagationStopped = true;

        public void StopImmediatePropagation()
        {
            isPropagationStopped = true;
            isImmediatePropagationStopped = true;
        }

        public void PreventDefault() => isDefaultPrevented = true;

        public void Dispose()
        {
        }
    }
}
