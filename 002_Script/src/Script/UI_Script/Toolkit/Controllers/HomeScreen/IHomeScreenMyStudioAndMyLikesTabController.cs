/*
 * Contract for the combined My Studio and My Likes tab. Its factory takes the home-screen
 * controller, that tab's view and a texture cache, and returns the combined controller.
 */
using Script.Services;
using Script.UI_Script.Toolkit.Views.HomeScreen;
using Studio.UI.Components;
using UnityEngine;
using Zenject;

namespace Script.UI_Script.Toolkit.Controllers.HomeScreen
{
    public interface IHomeScreenMyStudioAndMyLikesTabController : ITabListener
    {
        public class Factory : PlaceholderFactory<IHomeScreenController, IHomeScreenMyStudioAndMyLikesTabViewComponent, 
            IWebCache<Texture2D>, IHomeScreenMyStudioAndMyLikesTabController> 
        {
        }
    }
}
