// Stand-in for Zenject: a prefab's own context; made with the prefab, it installs into a sub-container of the container
// that makes the prefab, injects the prefab's behaviours from it and initializes, then ticks and disposes.
using System.Collections.Generic;
using UnityEngine;

namespace Zenject
{
    public class GameObjectContext : MonoBehaviour
    {
        public List<MonoInstaller> Installers = new List<MonoInstaller>();

        ContextKernel _kernel;

        public DiContainer Container { get; private set; }

        internal void Install(DiContainer parent)
        {
            Container = parent.CreateSubContainer();
            foreach (var installer in Installers)
            {
                Container.InjectOnce(installer);
                installer.SetContainer(Container);
                installer.InstallBindings();
            }
            Container.FlushBindings();
        }

        internal void Run()
        {
            Container.ResolveRoots();
            _kernel = new ContextKernel(Container);
            _kernel.Start();
        }

        void Update()
        {
            _kernel?.Tick();
        }

        void LateUpdate()
        {
            _kernel?.LateTick();
        }

        void OnDestroy()
        {
            _kernel?.Dispose();
        }
    }
}
