/*
 * A tab listener that raises LaunchTutorial. Its Zenject factory builds it from a tutorial banner
 * view component.
 */
using System;
using Script.UI_Script.Toolkit.Views.HomeScreen;
using Studio.UI.Components;
using Zenject;

namespace Script.UI_Script.Toolkit.Controllers.HomeScreen
{
    public interface ITutorialBannerController : ITabListener
    {
        public event Action LaunchTutorial;

        public class Factory : PlaceholderFactory<ITutorialBannerViewComponent, ITutorialBannerController>
        {
        }
    }
}
