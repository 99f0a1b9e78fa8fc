/*
 * Controller for one tile of the user's own models, with all members inherited. Unlike the gallery
 * item factory, its factory takes only the model and a texture cache, with no like updater.
 */
using Script.Services;
using Script.UI_Script.Toolkit.Views;
using Studio.DataModel.BackendData;
using UnityEngine;
using Zenject;

namespace Script.UI_Script.Toolkit.Controllers.HomeScreen
{
    public interface IMyStudioItemController : ISwappableController<IMyStudioItemViewComponent>, IModelController
    {
        // All fields are in parent interfaces.

        public class Factory : PlaceholderFactory<GalleryModel, IWebCache<Texture2D>, IMyStudioItemController>
        {
        }
    }
}
