// Stand-in for Zenject: runs a context's IInitializable, ITickable, ILateTickable and IDisposable bindings.
using System;
using System.Collections.Generic;

namespace Zenject
{
    internal sealed class ContextKernel
    {
        readonly DiContainer _container;
        List<IInitializable> _initializables = new List<IInitializable>();
        List<ITickable> _tickables = new List<ITickable>();
        List<ILateTickable> _lateTickables = new List<ILateTickable>();
        List<IDisposable> _disposables = new List<IDisposable>();
        bool _started;
        bool _disposed;

        public ContextKernel(DiContainer container)
        {
            _container = container;
        }

        public bool Started => _started;

        // Only the context's own bindings count, not its parents'.
        public void Start()
        {
            if (_started) return;
            _started = true;
            // Each list keeps only binding order. In this stub, Zenject's execution-order
            // priorities for initializables, tickables and disposables are not applied.
            _initializables = _container.ResolveAllLocal<IInitializable>();
            _tickables = _container.ResolveAllLocal<ITickable>();
            _lateTickables = _container.ResolveAllLocal<ILateTickable>();
            _disposables = _container.ResolveAllLocal<IDisposable>();
            foreach (var initializable in _initializables)
                initializable.Initialize();
        }

        public void Tick()
        {
            if (_disposed) return;
            foreach (var tickable in _tickables)
                tickable.Tick();
        }

        public void LateTick()
        {
            if (_disposed) return;
            foreach (var tickable in _lateTickables)
                tickable.LateTick();
        }

        // Reverse order of binding; one failing Dispose does not stop the rest.
        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            for (int i = _disposables.Count - 1; i >= 0; i--)
            {
                try
                {
                    _disposables[i].Dispose();
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine($"Zenject: error while disposing '{_disposables[i].GetType().FullName}': {e}");
                }
            }
        }
    }
}
