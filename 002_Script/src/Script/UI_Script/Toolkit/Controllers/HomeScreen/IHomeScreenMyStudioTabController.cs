/*
 * Contract for the My Studio tab controller. Its factory takes the home-screen controller, the
 * shared parent view, the My Studio view and a texture cache, in that order.
 */
using Script.Services;
using Script.UI_Script.Toolkit.Views.HomeScreen;
using Studio.UI.Components;
using UnityEngine;
using Zenject;

namespace Script.UI_Script.Toolkit.Controllers.HomeScreen
{
    public interface IHomeScreenMyStudioTabController : ITabListener
    {
        public class Factory : PlaceholderFactory<IHomeScreenController, IHomeScreenMyStudioAndMyLikesTabViewComponent, IHomeScreenMyStudioTabViewComponent, IWebCache<Texture2D>, IHomeScreenMyStudioTabController> 
        {
        }
    }
}
