// Stand-in for Zenject: a declared signal type with its subscriptions, and the DeclareSignal fluent binder.
using System;
using System.Collections.Generic;

namespace Zenject
{
    internal sealed class SignalSubscription
    {
        public object Token;
        public Action<object> Invoke;
        public SignalBus Owner;
        public SignalDeclaration Declaration;
        public bool Active = true;
    }

    internal sealed class SignalDeclaration
    {
        public readonly Type SignalType;
        public readonly List<SignalSubscription> Subscriptions = new List<SignalSubscription>();
        public bool RequireSubscriber;

        public SignalDeclaration(Type signalType)
        {
            SignalType = signalType;
        }
    }

    /// <summary>
    /// Only the subscriber rules are here, while Zenject's binder also has RunAsync, RunSync and
    /// tick-priority options; this stub fires every signal synchronously.
    /// </summary>
    public class DeclareSignalBinder
    {
        readonly SignalDeclaration _declaration;

        internal DeclareSignalBinder(SignalDeclaration declaration)
        {
            _declaration = declaration;
        }

        public DeclareSignalBinder OptionalSubscriber()
        {
            _declaration.RequireSubscriber = false;
            return this;
        }

        public DeclareSignalBinder RequireSubscriber()
        {
            _declaration.RequireSubscriber = true;
            return this;
        }
    }
}
