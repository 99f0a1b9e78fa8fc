/*
 * Tab listener for the gallery tab, which can also be switched to staff-pick filters. Its factory
 * takes the home-screen controller, the tab's view and a texture cache.
 */
using Script.Services;
using Script.UI_Script.Toolkit.Views.HomeScreen;
using Studio.UI.Components;
using UnityEngine;
using Zenject;

namespace Script.UI_Script.Toolkit.Controllers.HomeScreen
{
    public interface IHomeScreenGalleryTabController : ITabListener
    {
        void SetFiltersForStaffPicks();
        
        public class Factory : PlaceholderFactory<IHomeScreenController, IHomeScreenGalleryTabViewComponent, IWebCache<Texture2D>,IHomeScreenGalleryTabController>
        {
        }
    }
}
