// Stand-in for Zenject: the global root container, created on first use with a SignalBus installed.
namespace Zenject
{
    public sealed class ProjectContext
    {
        static ProjectContext s_instance;

        public static ProjectContext Instance => s_instance ??= new ProjectContext();

        public DiContainer Container { get; }

        internal ContextKernel Kernel { get; }

        ProjectContext()
        {
            Container = new DiContainer();
            Container.Bind<ProjectContext>().FromInstance(this);
            SignalBusInstaller.Install(Container);
            Kernel = new ContextKernel(Container);
        }

        // Run by the first SceneContext: NonLazy bindings, then the project's IInitializables.
        internal void EnsureStarted()
        {
            if (Kernel.Started) return;
            Container.ResolveRoots();
            Kernel.Start();
        }
    }
}
