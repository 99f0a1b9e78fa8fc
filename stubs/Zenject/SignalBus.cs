// Stand-in for Zenject: SignalBus for declared signal types; subscriptions are matched by delegate.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenject
{
    /// <summary>
    /// This bus has no signal identifiers or abstract firing, while Zenject's SignalBus also offers
    /// SubscribeId, FireId and AbstractFire.
    /// </summary>
    public class SignalBus
    {
        readonly DiContainer _container;
        readonly SignalBus _parent;
        readonly List<SignalSubscription> _ownSubscriptions = new List<SignalSubscription>();

        internal SignalBus(DiContainer container, SignalBus parent)
        {
            _container = container;
            _parent = parent;
        }

        SignalDeclaration FindDeclaration(Type signalType) =>
            _container.GetLocalSignalDeclaration(signalType) ?? _parent?.FindDeclaration(signalType);

        SignalDeclaration RequireDeclaration(Type signalType, string action) =>
            FindDeclaration(signalType) ?? throw new ZenjectException(
                $"Tried to {action} undeclared signal '{DiContainer.TypeName(signalType)}'. Declare it with Container.DeclareSignal<{DiContainer.TypeName(signalType)}>().");

        // ---- subscribe ----

        public void Subscribe<TSignal>(Action callback) => Add(typeof(TSignal), callback, _ => callback());

        public void Subscribe<TSignal>(Action<TSignal> callback) => Add(typeof(TSignal), callback, s => callback((TSignal)s));

        public void Subscribe(Type signalType, Action<object> callback) => Add(signalType, callback, callback);

        void Add(Type signalType, Delegate token, Action<object> invoke)
        {
            if (token == null) throw new ZenjectException("Subscribe was given a null callback.");
            var declaration = RequireDeclaration(signalType, "subscribe to");
            if (declaration.Subscriptions.Any(s => s.Token.Equals(token)))
                throw new ZenjectException($"The same callback is already subscribed to signal '{DiContainer.TypeName(signalType)}'.");
            var subscription = new SignalSubscription { Token = token, Invoke = invoke, Owner = this, Declaration = declaration };
            declaration.Subscriptions.Add(subscription);
            _ownSubscriptions.Add(subscription);
        }

        // ---- unsubscribe ----

        public void Unsubscribe<TSignal>(Action callback) => Remove(typeof(TSignal), callback, true);

        public void Unsubscribe<TSignal>(Action<TSignal> callback) => Remove(typeof(TSignal), callback, true);

        public void Unsubscribe(Type signalType, Action<object> callback) => Remove(signalType, callback, true);

        public void TryUnsubscribe<TSignal>(Action callback) => Remove(typeof(TSignal), callback, false);

        public void TryUnsubscribe<TSignal>(Action<TSignal> callback) => Remove(typeof(TSignal), callback, false);

        void Remove(Type signalType, Delegate token, bool required)
        {
            var declaration = required ? RequireDeclaration(signalType, "unsubscribe from") : FindDeclaration(signalType);
            var subscription = declaration?.Subscriptions.FirstOrDefault(s => s.Token.Equals(token));
            if (subscription == null)
            {
                if (required)
                    throw new ZenjectException($"Unsubscribe from signal '{DiContainer.TypeName(signalType)}' found no matching Subscribe.");
                return;
            }
            Detach(declaration, subscription);
        }

        static void Detach(SignalDeclaration declaration, SignalSubscription subscription)
        {
            subscription.Active = false;
            declaration.Subscriptions.Remove(subscription);
            subscription.Owner._ownSubscriptions.Remove(subscription);
        }

        // Drops every subscription made through this bus; the owning context calls it after disposing.
        internal void UnsubscribeAll()
        {
            foreach (var subscription in _ownSubscriptions.ToArray())
                Detach(subscription.Declaration, subscription);
        }

        // ---- fire ----

        public void Fire<TSignal>() => Fire(typeof(TSignal), NewSignal(typeof(TSignal)), true);

        public void Fire<TSignal>(TSignal signal) => Fire(typeof(TSignal), signal, true);

        public void TryFire<TSignal>() => Fire(typeof(TSignal), NewSignal(typeof(TSignal)), false);

        public void TryFire<TSignal>(TSignal signal) => Fire(typeof(TSignal), signal, false);

        /// <summary>
        /// A type without a parameterless constructor gives null here, while Zenject's
        /// Activator.CreateInstance would throw, and the instance is made before the declaration is
        /// checked.
        /// </summary>
        static object NewSignal(Type type) =>
            type.IsValueType || type.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(type) : null;

        void Fire(Type signalType, object signal, bool required)
        {
            var declaration = required ? RequireDeclaration(signalType, "fire") : FindDeclaration(signalType);
            if (declaration == null) return;
            if (declaration.RequireSubscriber && declaration.Subscriptions.Count == 0)
                throw new ZenjectException($"Signal '{DiContainer.TypeName(signalType)}' was fired with no subscriber, but it requires one.");
            // A handler may subscribe or unsubscribe others while this runs; those removed are skipped.
            foreach (var subscription in declaration.Subscriptions.ToArray())
            {
                if (subscription.Active) subscription.Invoke(signal);
            }
        }
    }
}
