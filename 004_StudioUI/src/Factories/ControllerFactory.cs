using Studio.UI;
using UnityEngine.UIElements;
using Zenject;

namespace Studio.UI.Factories
{
    /// <summary>
    /// A factory that creates a view and then a controller for it.
    /// </summary>
    /// <typeparam name="TView">The type of the view</typeparam>
    /// <typeparam name="TController">The type of the view controller</typeparam>
    /// <typeparam name="TViewFactory">The type of view factory used to create the view</typeparam>
    public class ControllerFactory<TView, TController, TViewFactory> : IFactory<TController>
        where TView : IView
        where TViewFactory : PlaceholderFactory<TView>
    {
        private readonly DiContainer _container;
        private readonly TViewFactory _viewFactory;

        public ControllerFactory(DiContainer container, TViewFactory viewFactory)
        {
            _container = container;
            _viewFactory = viewFactory;
        }

        public TController Create()
        {
            // The view is built first because the controller needs it at construction; every call
            // yields a new view and a new controller.
            var view = _viewFactory.Create();
            // The view is passed as an extra argument, so the controller's constructor receives
            // this exact view instead of one resolved from the container.
            return _container.Instantiate<TController>(new object[] { view });
        }
    }

    public class ControllerFactory<TParam, TView, TController, TViewFactory>: IFactory<TParam, TController>
        where TView : IView
        where TViewFactory : PlaceholderFactory<TView>
    {
        private readonly DiContainer _container;
        private readonly TViewFactory _viewFactory;

        public ControllerFactory(DiContainer container, TViewFactory viewFactory)
        {
            _container = container;
            _viewFactory = viewFactory;
        }

        public TController Create(TParam param)
        {
            var view = _viewFactory.Create();
            // Both the start value and the view are handed to the controller's constructor,
            // together with any bindings the container resolves.
            return _container.Instantiate<TController>(new object[] { param, view });
        }
    }
}
