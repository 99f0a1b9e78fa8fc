/*
 * Contract for the liked-models tab controller. Its factory takes the home-screen controller, the
 * shared parent view, the liked-models view and a texture cache, in that order.
 */
using Script.Services;
using Script.UI_Script.Toolkit.Views.HomeScreen;
using Studio.UI.Components;
using UnityEngine;
using Zenject;

namespace Script.UI_Script.Toolkit.Controllers.HomeScreen
{
    public interface IHomeScreenMyLikesTabController : ITabListener
    {
        public class Factory : PlaceholderFactory<IHomeScreenController, IHomeScreenMyStudioAndMyLikesTabViewComponent, IHomeScreenMyLikesTabViewComponent, IWebCache<Texture2D>, IHomeScreenMyLikesTabController> 
        {
        }
    }
}
