using Script.UI_Script.RecentWidget;
using UnityEngine;
using Zenject;

namespace Studio.Startup.MonoInstallers
{
    /// <summary>
    /// Binds what the build-mode scene's GameWorld alone asks for: the recent-parts window and its
    /// preferences.
    /// </summary>
    public class GameWorldMonoInstaller : MonoInstaller
    {
        [SerializeField]
        private global::Script.Preference.RecentWidgetPreferences _recentWidgetPreferences;

        public override void InstallBindings()
        {
            Container.Bind<global::Script.Preference.IRecentWidgetPreferences>().FromInstance(_recentWidgetPreferences).AsSingle();
            // The window is the older widget kit's RecentWidget, which places itself from its preferences.
            Container.BindFactory<global::RecentWidget, RecentWidget_Factory>().FromMethod(c => global::RecentWidget.Instance());
        }
    }
}
