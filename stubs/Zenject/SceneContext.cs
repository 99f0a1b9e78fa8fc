// Stand-in for Zenject: a scene's context; on Awake it installs, injects the scene and initializes, then ticks and disposes.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zenject
{
    [DefaultExecutionOrder(-9999)]
    public class SceneContext : MonoBehaviour
    {
        // The first live scene context also ticks the project context.
        static readonly List<SceneContext> s_live = new List<SceneContext>();
        static bool s_quitting;

        // Run on each new scene container before its installers.
        public static Action<DiContainer> ExtraBindingsInstallMethod;

        public List<MonoInstaller> Installers = new List<MonoInstaller>();

        ContextKernel _kernel;

        public DiContainer Container { get; private set; }

        void Awake()
        {
            var project = ProjectContext.Instance;
            project.EnsureStarted();

            Container = project.Container.CreateSubContainer();
            Container.Bind<SceneContext>().FromInstance(this);
            SignalBusInstaller.Install(Container);
            ExtraBindingsInstallMethod?.Invoke(Container);
            foreach (var installer in Installers)
            {
                if (installer == null) continue;
                Container.InjectOnce(installer);
                installer.SetContainer(Container);
                installer.InstallBindings();
            }
            Container.FlushBindings();

            // As Zenject does: the NonLazy bindings first, then what is in the scene now (components added later are not).
            Container.ResolveRoots();
            foreach (var behaviour in UnityEngine.Object.FindObjectsOfType<MonoBehaviour>())
            {
                if (behaviour != null && !ReferenceEquals(behaviour, this)) Container.InjectOnce(behaviour);
            }

            _kernel = new ContextKernel(Container);
            s_live.Add(this);
            _kernel.Start();
        }

        void Update()
        {
            if (s_live.Count > 0 && ReferenceEquals(s_live[0], this)) ProjectContext.Instance.Kernel.Tick();
            _kernel?.Tick();
        }

        void LateUpdate()
        {
            if (s_live.Count > 0 && ReferenceEquals(s_live[0], this)) ProjectContext.Instance.Kernel.LateTick();
            _kernel?.LateTick();
        }

        void OnApplicationQuit()
        {
            s_quitting = true;
        }

        // On quit, the project context is disposed after the last scene context.
        void OnDestroy()
        {
            s_live.Remove(this);
            _kernel?.Dispose();
            Container?.TryResolve<SignalBus>()?.UnsubscribeAll();
            if (s_quitting && s_live.Count == 0) ProjectContext.Instance.Kernel.Dispose();
        }
    }
}
