// Stand-in for Zenject: installs a SignalBus into a container, chained to the nearest ancestor's bus.
namespace Zenject
{
    public class SignalBusInstaller
    {
        public static void Install(DiContainer container)
        {
            container.FlushBindings();
            if (container.HasLocalSignalBus) return;
            var parentBus = container.ParentContainer?.TryResolve<SignalBus>();
            container.Bind<SignalBus>().FromInstance(new SignalBus(container, parentBus));
            container.FlushBindings();
        }
    }
}
