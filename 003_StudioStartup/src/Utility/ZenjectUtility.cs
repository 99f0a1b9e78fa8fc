using Zenject;

namespace Studio.Startup.Utility
{
    public static class ZenjectUtility
    {
        /// <summary>
        /// Binds TConcrete to its interfaces and itself unless TContract is bound already; returns null then.
        /// </summary>
        public static ConcreteIdArgConditionCopyNonLazyBinder BindInterfacesAndSelfToIfNotBound<TContract, TConcrete>(DiContainer container)
            where TConcrete : TContract
        {
            if (container.HasBinding<TContract>())
            {
                return null;
            }

            return container.BindInterfacesAndSelfTo<TConcrete>();
        }
    }
}
