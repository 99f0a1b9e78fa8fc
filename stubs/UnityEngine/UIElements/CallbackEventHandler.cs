// Stand-in for UnityEngine.UIElements.CallbackEventHandler: registered callbacks and the phases they run in.
using System;
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public abstract class CallbackEventHandler : IEventHandler
    {
        sealed class Registration
        {
            public Type EventType;
            public Delegate Callback;
            public bool TrickleDown;
            public Action<EventBase> Invoke;
        }

        List<Registration> _callbacks;

        public void RegisterCallback<TEventType>(EventCallback<TEventType> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown)
            where TEventType : EventBase<TEventType>, new()
        {
            Add(typeof(TEventType), callback, useTrickleDown, e => callback((TEventType)e));
        }

        public void RegisterCallback<TEventType, TUserArgsType>(EventCallback<TEventType, TUserArgsType> callback, TUserArgsType userArgs,
            TrickleDown useTrickleDown = TrickleDown.NoTrickleDown) where TEventType : EventBase<TEventType>, new()
        {
            // Add drops a repeat registration, so the first userArgs stay; Unity instead replaces
            // the user arguments on the existing registration.
            Add(typeof(TEventType), callback, useTrickleDown, e => callback((TEventType)e, userArgs));
        }

        public void UnregisterCallback<TEventType>(EventCallback<TEventType> callback, TrickleDown useTrickleDown = TrickleDown.NoTrickleDown)
            where TEventType : EventBase<TEventType>, new()
        {
            Remove(typeof(TEventType), callback, useTrickleDown);
        }

        public void UnregisterCallback<TEventType, TUserArgsType>(EventCallback<TEventType, TUserArgsType> callback,
            TrickleDown useTrickleDown = TrickleDown.NoTrickleDown) where TEventType : EventBase<TEventType>, new()
        {
            Remove(typeof(TEventType), callback, useTrickleDown);
        }

        void Add(Type type, Delegate callback, TrickleDown trickleDown, Action<EventBase> invoke)
        {
            _callbacks ??= new List<Registration>();
            bool trickle = trickleDown == TrickleDown.TrickleDown;
            // Like the engine, a callback is registered once per event type and phase.
            if (_callbacks.Exists(r => r.EventType == type && r.TrickleDown == trickle && Equals(r.Callback, callback)))
            {
                return;
            }
            _callbacks.Add(new Registration { EventType = type, Callback = callback, TrickleDown = trickle, Invoke = invoke });
        }

        void Remove(Type type, Delegate callback, TrickleDown trickleDown)
        {
            bool trickle = trickleDown == TrickleDown.TrickleDown;
            _callbacks?.RemoveAll(r => r.EventType == type && r.TrickleDown == trickle && Equals(r.Callback, callback));
        }

        public abstract void SendEvent(EventBase e);

        /// <summary>Runs this handler's callbacks for the event's current phase.</summary>
        public virtual void HandleEvent(EventBase evt)
        {
            if (evt == null)
            {
                return;
            }

            switch (evt.propagationPhase)
            {
                case PropagationPhase.TrickleDown:
                    Invoke(evt, true, false);
                    break;
                case PropagationPhase.AtTarget:
                    Invoke(evt, true, true);
                    break;
                case PropagationPhase.BubbleUp:
                    Invoke(evt, false, true);
                    break;
                case PropagationPhase.DefaultActionAtTarget:
                    ExecuteDefaultActionAtTarget(evt);
                    break;
                case PropagationPhase.DefaultAction:
                    ExecuteDefaultAction(evt);
                    break;
            }
        }

        void Invoke(EventBase evt, bool trickle, bool bubble)
        {
            if (_callbacks == null)
            {
                return;
            }

            var type = evt.GetType();
            foreach (var r in _callbacks.ToArray())
            {
                if (evt.isImmediatePropagationStopped)
                {
                    return;
                }
                if (r.EventType == type && ((r.TrickleDown && trickle) || (!r.TrickleDown && bubble)))
                {
                    r.Invoke(evt);
                }
            }
        }

        protected virtual void ExecuteDefaultActionAtTarget(EventBase evt)
        {
        }

        protected virtual void ExecuteDefaultAction(EventBase evt)
        {
        }
    }
}
