// Stand-in for Zenject: the fluent part of Bind statements; one binder type carries every step (To, FromInstance, scopes, WithArguments, NonLazy).
namespace Zenject
{
    /// <summary>
    /// This stub has no When or WhenInjectedInto steps, which Zenject's binder of this name offers,
    /// so a binding here always applies whatever it is injected into.
    /// </summary>
    public class ConcreteIdArgConditionCopyNonLazyBinder
    {
        internal readonly BindInfo Info;

        internal ConcreteIdArgConditionCopyNonLazyBinder(BindInfo info)
        {
            Info = info;
        }

        public ConcreteIdArgConditionCopyNonLazyBinder FromInstance(object instance)
        {
            if (instance == null)
                throw new ZenjectException("FromInstance was given null.");
            foreach (var contract in Info.Contracts)
            {
                if (!contract.IsInstanceOfType(instance))
                    throw new ZenjectException($"FromInstance: '{DiContainer.TypeName(instance.GetType())}' is not a '{DiContainer.TypeName(contract)}'.");
            }
            Info.Source = BindSource.Instance;
            Info.Instance = instance;
            return this;
        }

        public ConcreteIdArgConditionCopyNonLazyBinder AsSingle()
        {
            Info.Scope = BindScope.Single;
            return this;
        }

        public ConcreteIdArgConditionCopyNonLazyBinder AsCached()
        {
            Info.Scope = BindScope.Cached;
            return this;
        }

        public ConcreteIdArgConditionCopyNonLazyBinder AsTransient()
        {
            Info.Scope = BindScope.Transient;
            return this;
        }

        public ConcreteIdArgConditionCopyNonLazyBinder WithArguments(params object[] args)
        {
            Info.Arguments = TypedArg.FromObjects(args);
            return this;
        }

        public ConcreteIdArgConditionCopyNonLazyBinder NonLazy()
        {
            Info.NonLazy = true;
            return this;
        }

        public ConcreteIdArgConditionCopyNonLazyBinder IfNotBound()
        {
            Info.IfNotBound = true;
            return this;
        }
    }

    /// <summary>
    /// WithId is not offered here, unlike Zenject, so bindings for the same contract cannot be told
    /// apart by identifier.
    /// </summary>
    public class ConcreteIdBinderGeneric<TContract> : ConcreteIdArgConditionCopyNonLazyBinder
    {
        internal ConcreteIdBinderGeneric(BindInfo info) : base(info)
        {
        }

        public ConcreteIdArgConditionCopyNonLazyBinder To<TConcrete>() where TConcrete : TContract
        {
            Info.Concrete = typeof(TConcrete);
            return this;
        }

        // The value is read from another bound object when it is first needed.
        public ConcreteIdArgConditionCopyNonLazyBinder FromResolveGetter<TObj>(System.Func<TObj, TContract> getter)
        {
            Info.Source = BindSource.Method;
            Info.Method = c => getter(c.Resolve<TObj>());
            return this;
        }
    }
}
