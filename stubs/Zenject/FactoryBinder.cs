// Stand-in for Zenject: the fluent part of BindFactory (FromNew, To, FromMethod, FromFactory).
using System;

namespace Zenject
{
    /// <summary>
    /// FromNew, To, FromMethod and FromFactory return nothing in this stub, so nothing can be
    /// chained after them, unlike Zenject, whose binder methods return a further binder.
    /// </summary>
    public abstract class FactoryBinderBase<TValue>
    {
        internal Func<DiContainer, TypedArg[], object> Creator;

        // Instantiates TValue itself, with the Create parameters as extra arguments.
        public void FromNew() => Creator = (c, args) => c.InstantiateInternal(typeof(TValue), args, null);

        public void To<TConcrete>() where TConcrete : TValue =>
            Creator = (c, args) => c.InstantiateInternal(typeof(TConcrete), args, null);

        // The custom factory is made once per bound factory, through the container.
        private protected void UseFactory(Type factoryType, Func<object, TypedArg[], object> create)
        {
            object custom = null;
            Creator = (c, args) => create(custom ??= c.InstantiateInternal(factoryType, Array.Empty<TypedArg>(), null), args);
        }
    }

    public class FactoryBinder<TValue> : FactoryBinderBase<TValue>
    {
        public void FromMethod(Func<DiContainer, TValue> method) => Creator = (c, a) => method(c);

        public void FromFactory<TFactory>() where TFactory : IFactory<TValue> =>
            UseFactory(typeof(TFactory), (f, a) => ((TFactory)f).Create());
    }

    public class FactoryBinder<TParam1, TValue> : FactoryBinderBase<TValue>
    {
        public void FromMethod(Func<DiContainer, TParam1, TValue> method) =>
            Creator = (c, a) => method(c, (TParam1)a[0].Value);

        public void FromFactory<TFactory>() where TFactory : IFactory<TParam1, TValue> =>
            UseFactory(typeof(TFactory), (f, a) => ((TFactory)f).Create((TParam1)a[0].Value));
    }

    public class FactoryBinder<TParam1, TParam2, TValue> : FactoryBinderBase<TValue>
    {
        public void FromMethod(Func<DiContainer, TParam1, TParam2, TValue> method) =>
            Creator = (c, a) => method(c, (TParam1)a[0].Value, (TParam2)a[1].Value);

        public void FromFactory<TFactory>() where TFactory : IFactory<TParam1, TParam2, TValue> =>
            UseFactory(typeof(TFactory), (f, a) => ((TFactory)f).Create((TParam1)a[0].Value, (TParam2)a[1].Value));
    }

    public class FactoryBinder<TParam1, TParam2, TParam3, TValue> : FactoryBinderBase<TValue>
    {
        public void FromMethod(Func<DiContainer, TParam1, TParam2, TParam3, TValue> method) =>
            Creator = (c, a) => method(c, (TParam1)a[0].Value, (TParam2)a[1].Value, (TParam3)a[2].Value);

        public void FromFactory<TFactory>() where TFactory : IFactory<TParam1, TParam2, TParam3, TValue> =>
            UseFactory(typeof(TFactory), (f, a) => ((TFactory)f).Create((TParam1)a[0].Value, (TParam2)a[1].Value, (TParam3)a[2].Value));
    }

    public class FactoryBinder<TParam1, TParam2, TParam3, TParam4, TValue> : FactoryBinderBase<TValue>
    {
        public void FromMethod(Func<DiContainer, TParam1, TParam2, TParam3, TParam4, TValue> method) =>
            Creator = (c, a) => method(c, (TParam1)a[0].Value, (TParam2)a[1].Value, (TParam3)a[2].Value, (TParam4)a[3].Value);

        public void FromFactory<TFactory>() where TFactory : IFactory<TParam1, TParam2, TParam3, TParam4, TValue> =>
            UseFactory(typeof(TFactory), (f, a) => ((TFactory)f).Create((TParam1)a[0].Value, (TParam2)a[1].Value, (TParam3)a[2].Value, (TParam4)a[3].Value));
    }
}
