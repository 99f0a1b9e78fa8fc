// Stand-in for Zenject: DiContainer.BindFactory for PlaceholderFactory subclasses with zero to four parameters.
namespace Zenject
{
    public partial class DiContainer
    {
        public FactoryBinder<TValue> BindFactory<TValue, TFactory>()
            where TFactory : PlaceholderFactory<TValue> =>
            BindFactoryCore<TValue, TFactory, FactoryBinder<TValue>>(new FactoryBinder<TValue>());

        public FactoryBinder<TParam1, TValue> BindFactory<TParam1, TValue, TFactory>()
            where TFactory : PlaceholderFactory<TParam1, TValue> =>
            BindFactoryCore<TValue, TFactory, FactoryBinder<TParam1, TValue>>(new FactoryBinder<TParam1, TValue>());

        public FactoryBinder<TParam1, TParam2, TValue> BindFactory<TParam1, TParam2, TValue, TFactory>()
            where TFactory : PlaceholderFactory<TParam1, TParam2, TValue> =>
            BindFactoryCore<TValue, TFactory, FactoryBinder<TParam1, TParam2, TValue>>(new FactoryBinder<TParam1, TParam2, TValue>());

        public FactoryBinder<TParam1, TParam2, TParam3, TValue> BindFactory<TParam1, TParam2, TParam3, TValue, TFactory>()
            where TFactory : PlaceholderFactory<TParam1, TParam2, TParam3, TValue> =>
            BindFactoryCore<TValue, TFactory, FactoryBinder<TParam1, TParam2, TParam3, TValue>>(new FactoryBinder<TParam1, TParam2, TParam3, TValue>());

        public FactoryBinder<TParam1, TParam2, TParam3, TParam4, TValue> BindFactory<TParam1, TParam2, TParam3, TParam4, TValue, TFactory>()
            where TFactory : PlaceholderFactory<TParam1, TParam2, TParam3, TParam4, TValue> =>
            BindFactoryCore<TValue, TFactory, FactoryBinder<TParam1, TParam2, TParam3, TParam4, TValue>>(new FactoryBinder<TParam1, TParam2, TParam3, TParam4, TValue>());

        // One factory instance per binding; its creation method is read when the factory is first resolved.
        TBinder BindFactoryCore<TValue, TFactory, TBinder>(TBinder binder) where TBinder : FactoryBinderBase<TValue>
        {
            AddMethodBinding(typeof(TFactory), c =>
            {
                var factory = (PlaceholderFactoryBase<TValue>)c.InstantiateInternal(typeof(TFactory), System.Array.Empty<TypedArg>(), null);
                // binder.Creator stays null here when the binding names no From method or To,
                // unlike Zenject, whose BindFactory without one makes the value with new.
                factory.Configure(c, binder.Creator);
                return factory;
            });
            return binder;
        }
    }
}
