// Stand-in for Zenject: a dependency resolved from its container on first use of Value.
namespace Zenject
{
    public class LazyInject<T>
    {
        readonly DiContainer _container;
        bool _hasValue;
        T _value;

        internal LazyInject(DiContainer container)
        {
            _container = container;
        }

        public T Value
        {
            get
            {
                if (!_hasValue)
                {
                    _value = _container.Resolve<T>();
                    _hasValue = true;
                }
                return _value;
            }
        }
    }
}
