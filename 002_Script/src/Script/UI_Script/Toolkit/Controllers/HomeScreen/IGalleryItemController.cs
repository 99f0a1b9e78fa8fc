/*
 * Controller for one gallery model tile, with like toggling, view swapping and model access coming
 * from its parent interfaces. Its factory takes the model, a like-status updater and a texture
 * cache.
 */
using Script.Services;
using Script.UI_Script.Toolkit.Views;
using Studio.DataModel.BackendData;
using UnityEngine;
using Zenject;

namespace Script.UI_Script.Toolkit.Controllers.HomeScreen
{
    public interface IGalleryItemController : ICanToggleLikeStatus, ISwappableController<IGalleryItemViewComponent>, IModelController
    {
        // All fields are in parent interfaces.
        
        public class Factory : PlaceholderFactory<GalleryModel,IGalleryModelLikeStatusUpdater, IWebCache<Texture2D>, IGalleryItemController>
        {
        }
    }
}
