using System;
using Studio.UI;

namespace Script.UI_Script.Toolkit.Views.HomeScreen
{
    /// <summary>
    /// The banner that offers the tutorial.
    /// </summary>
    public interface ITutorialBannerViewComponent : IToolkitViewComponent
    {
        public event Action LaunchTutorialButtonPressed;
        public event Action DismissButtonPressed;

        public void Dismiss();
    }
}
