/*
 * Tab listener for a set detail page. It exposes the set currently shown and loads a given set's
 * details asynchronously. Its factory takes the home-screen controller, the tab's view and a
 * texture cache.
 */
using Cysharp.Threading.Tasks;
using Script.Services;
using Script.Services.LEGOSetImport.Categories;
using Script.UI_Script.Toolkit.Views.HomeScreen;
using Studio.UI.Components;
using UnityEngine;
using Zenject;

namespace Script.UI_Script.Toolkit.Controllers.HomeScreen
{
    public interface IHomeScreenLEGOSetDetailsTabController : ITabListener
    {
        public LEGOSetQueryResultItem SetInfo {get;}
        public UniTask LoadLEGOSetDetailsAsync(LEGOSetQueryResultItem setInfo);
        public class Factory : PlaceholderFactory<IHomeScreenController, IHomeScreenLEGOSetDetailsTabViewComponent, IWebCache<Texture2D>, IHomeScreenLEGOSetDetailsTabController>
        {
        }
    }
}
