using UnityEngine;
using Zenject;

namespace Studio.Startup.MonoInstallers
{
    /// <summary>
    /// Binds the instruction maker's own context: it runs in the instruction maker's mode, whose keyboard shortcuts are
    /// its shipped fixed ones merged with the user's instruction-maker map.
    /// </summary>
    public class InstructionMakerMonoInstaller : MonoInstaller
    {
        [SerializeField]
        private Script.Services.StaticKeyboardShortcutsScriptableObject _staticKeyboardShortcuts;

        public override void InstallBindings()
        {
            Container.Bind<Studio.Application.RuntimeInfo.DataTypes.StudioMode>().FromInstance(Studio.Application.RuntimeInfo.DataTypes.StudioMode.IS).AsSingle();
            Container.Bind<Script.Services.StaticKeyboardShortcutsScriptableObject>().FromInstance(_staticKeyboardShortcuts).AsSingle();
            Container.BindInterfacesAndSelfTo<Script.Services.KeyboardShortcutsMapService>().AsSingle();
        }
    }
}
