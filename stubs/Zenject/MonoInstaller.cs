// Stand-in for Zenject: a MonoBehaviour whose InstallBindings adds bindings to its context's container.
using UnityEngine;

namespace Zenject
{
    public class MonoInstaller : MonoBehaviour
    {
        DiContainer _container;

        protected DiContainer Container => _container;

        internal void SetContainer(DiContainer container)
        {
            _container = container;
        }

        public virtual void InstallBindings()
        {
        }
    }
}
