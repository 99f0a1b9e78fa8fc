using Studio.Application.Services;
using Studio.BFF.API;
using Zenject;

namespace Studio.Startup.MonoInstallers
{
    /// <summary>
    /// Binds the program's services, views and factories.
    /// </summary>
    public class StudioMonoInstaller : MonoInstaller
    {
        public override void InstallBindings()
        {
            Container.Bind<IFileSystemService>().FromInstance(FileSystemService.Instance).AsSingle();
            Container.BindInterfacesAndSelfTo<StudioBFFAPIConfigurationWithToken>().AsSingle();
        }
    }
}
