/*
 * Tab listener for a model detail page. It exposes the model shown and loads a model's details
 * asynchronously with a registerView flag. Its factory takes the home-screen controller, the tab's
 * view and a texture cache.
 */
using Cysharp.Threading.Tasks;
using Script.Services;
using Script.UI_Script.Toolkit.Views.HomeScreen;
using Studio.DataModel.BackendData;
using Studio.UI.Components;
using UnityEngine;
using Zenject;

namespace Script.UI_Script.Toolkit.Controllers.HomeScreen
{
    public interface IHomeScreenModelDetailsTabController : ITabListener
    {
        public GalleryModel ModelInfo { get; }
        public UniTask LoadModelDetailsAsync(GalleryModel model, bool registerView);
        
        public class Factory : PlaceholderFactory<IHomeScreenController, IHomeScreenModelDetailsTabViewComponent, IWebCache<Texture2D>, IHomeScreenModelDetailsTabController>
        {
        }
    }
}
