// Stand-in for Zenject: PlaceholderFactory with zero to four parameters; Create builds the value as its BindFactory says.
using System;

namespace Zenject
{
    public abstract class PlaceholderFactoryBase<TValue>
    {
        DiContainer _container;
        Func<DiContainer, TypedArg[], object> _create;

        /// <summary>
        /// Any container that injects the factory gives it a container here, so Create works
        /// without BindFactory in this stub, while in Zenject a factory not bound through
        /// BindFactory fails to inject for lack of its provider.
        /// </summary>
        [Inject]
        void InjectFactoryContainer(DiContainer container)
        {
            _container ??= container;
        }

        internal void Configure(DiContainer container, Func<DiContainer, TypedArg[], object> create)
        {
            _container = container;
            _create = create;
        }

        // Without a BindFactory creation method the value is instantiated through the container, with the parameters as extra arguments.
        private protected TValue CreateInternal(params TypedArg[] args)
        {
            if (_container == null)
                throw new ZenjectException($"Factory '{DiContainer.TypeName(GetType())}' was not made by a container; bind it with Container.BindFactory.");
            var value = _create != null ? _create(_container, args) : _container.InstantiateInternal(typeof(TValue), args, null);
            return (TValue)value;
        }
    }

    public class PlaceholderFactory<TValue> : PlaceholderFactoryBase<TValue>, IFactory<TValue>
    {
        public virtual TValue Create() => CreateInternal();
    }

    public class PlaceholderFactory<TParam1, TValue> : PlaceholderFactoryBase<TValue>, IFactory<TParam1, TValue>
    {
        public virtual TValue Create(TParam1 param1) =>
            CreateInternal(new TypedArg(typeof(TParam1), param1));
    }

    public class PlaceholderFactory<TParam1, TParam2, TValue> : PlaceholderFactoryBase<TValue>, IFactory<TParam1, TParam2, TValue>
    {
        public virtual TValue Create(TParam1 param1, TParam2 param2) =>
            CreateInternal(new TypedArg(typeof(TParam1), param1), new TypedArg(typeof(TParam2), param2));
    }

    public class PlaceholderFactory<TParam1, TParam2, TParam3, TValue> : PlaceholderFactoryBase<TValue>, IFactory<TParam1, TParam2, TParam3, TValue>
    {
        public virtual TValue Create(TParam1 param1, TParam2 param2, TParam3 param3) =>
            CreateInternal(new TypedArg(typeof(TParam1), param1), new TypedArg(typeof(TParam2), param2), new TypedArg(typeof(TParam3), param3));
    }

    public class PlaceholderFactory<TParam1, TParam2, TParam3, TParam4, TValue> : PlaceholderFactoryBase<TValue>, IFactory<TParam1, TParam2, TParam3, TParam4, TValue>
    {
        public virtual TValue Create(TParam1 param1, TParam2 param2, TParam3 param3, TParam4 param4) =>
            CreateInternal(new TypedArg(typeof(TParam1), param1), new TypedArg(typeof(TParam2), param2), new TypedArg(typeof(TParam3), param3), new TypedArg(typeof(TParam4), param4));
    }
}
