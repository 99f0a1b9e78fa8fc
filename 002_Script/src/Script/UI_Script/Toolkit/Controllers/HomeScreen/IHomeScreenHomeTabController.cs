/*
 * Tab listener for the home tab, adding nothing beyond ITabListener. Its factory takes the
 * home-screen controller, the tab's view and a texture cache.
 */
using Script.Services;
using Script.UI_Script.Toolkit.Views.HomeScreen;
using Studio.UI.Components;
using UnityEngine;
using Zenject;

namespace Script.UI_Script.Toolkit.Controllers.HomeScreen
{
    public interface IHomeScreenHomeTabController : ITabListener
    {
        public class Factory : PlaceholderFactory<IHomeScreenController, IHomeScreenHomeTabViewComponent, IWebCache<Texture2D>, IHomeScreenHomeTabController>
        {
        }
    }
}
