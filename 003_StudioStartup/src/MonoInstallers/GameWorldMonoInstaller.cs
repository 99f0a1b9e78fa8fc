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
            Container.BindFactory<global::Script.UI_Script.RecentWidget.RecentWidget, RecentWidget_Factory>().FromMethod(c =>
            {
                var widget = new GameObject("RecentWidget").AddComponent<global::Script.UI_Script.RecentWidget.RecentWidget>();
                c.Inject(widget);
                return widget;
            });
        }
    }
}
