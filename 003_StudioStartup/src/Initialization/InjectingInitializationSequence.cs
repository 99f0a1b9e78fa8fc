/*
 * Builds the step instances for a startup sequence from an ordered list of step types, using a
 * Zenject child container. Steps are created on the first GetSteps call, and the same list is
 * returned on every later call.
 */
using System;
using System.Collections.Generic;
using Zenject;

namespace Studio.Startup.Initialization
{
    public class InjectingInitializationSequence : IInitializationSequence, IDisposable
    {
        private readonly IReadOnlyList<Type> _stepOrder;

        private List<IInitializationStep> _steps;

        private readonly DiContainer _container;

        public InjectingInitializationSequence(IReadOnlyList<Type> stepOrder, DiContainer container)
        {
            _stepOrder = stepOrder;

            // A child container keeps the step bindings out of the parent while still letting
            // steps resolve services bound in the parent.
            this._container = container.CreateSubContainer();
        }

        public List<IInitializationStep> GetSteps()
        {
            if (_steps == null)
            {
                CreateSteps();
            }

            return _steps;
        }

        private void CreateSteps()
        {
            _steps = new List<IInitializationStep>(_stepOrder.Count);

            // Every type is bound before any is resolved, so a step can be injected with another
            // step from the list regardless of its position.
            foreach (Type t in _stepOrder)
            {
                _container.BindInterfacesAndSelfTo(t).AsSingle();
            }

            _container.FlushBindings();

            foreach (Type t in _stepOrder)
            {
                // Resolving in list order keeps _steps in the same order as _stepOrder. Because of
                // AsSingle, a step injected into another step is this same instance.
                _steps.Add((IInitializationStep) _container.Resolve(t));
            }
        }

        public void Dispose()
        {
        }
    }
}
