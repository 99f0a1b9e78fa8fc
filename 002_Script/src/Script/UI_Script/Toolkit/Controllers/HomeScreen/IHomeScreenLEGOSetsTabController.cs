/*
 * Tab listener for the sets list tab, adding nothing to ITabListener. Its factory takes the
 * home-screen controller, the tab's view and a texture cache.
 */
using Script.Services;
using Script.UI_Script.Toolkit.Views.HomeScreen;
using Studio.UI.Components;
using UnityEngine;
using Zenject;

namespace Script.UI_Script.Toolkit.Controllers.HomeScreen
{
    public interface IHomeScreenLEGOSetsTabController : ITabListener
    {
        public class Factory : PlaceholderFactory<IHomeScreenController, IHomeScreenLEGOSetsTabViewComponent, IWebCache<Texture2D>, IHomeScreenLEGOSetsTabController>
        {
        }
    }
}
