/*
 * Wraps a generic paged model handler, fixing its type arguments to gallery models, My Studio item
 * views and item controllers, and taking the page size and load counts from HomeScreenController.
 * The view list and the loading, details, total-count and request callbacks pass straight through.
 * The wrapper's own addition is the item factory, which builds one controller per model and starts
 * that controller's image download. The four public methods forward unchanged to the inner
 * handler.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Script.Services;
using Script.UI_Script.Toolkit.Views;
using Studio.DataModel.BackendData;
using Studio.UI.Components;
using UnityEngine;

namespace Script.UI_Script.Toolkit.Controllers.HomeScreen
{
    /// <summary>
    /// Pages of the user's own models in a virtual list.
    /// </summary>
    public class PagedMyStudioModelHandler
    {
        private readonly PagedModelHandler<GalleryModel, IMyStudioItemViewComponent, IMyStudioItemController> _handler;

        public PagedMyStudioModelHandler(
            IMyStudioItemController.Factory itemControllerFactory,
            IVirtualListViewComponent<IMyStudioItemViewComponent> list,
            IWebCache<Texture2D> textureCache,
            Action<bool> setLoading,
            Action<GalleryModel> openDetails,
            Action<int?> setTotalCount,
            Func<List<int>, int, UniTask<ModelResult<GalleryModel>>> requestModels)
        {
            // The factory lambda reads _handler only when it runs, so it uses the handler assigned
            // here and that handler's current RequestToken.
            _handler = new PagedModelHandler<GalleryModel, IMyStudioItemViewComponent, IMyStudioItemController>(
                model =>
                {
                    var controller = itemControllerFactory.Create(model, textureCache);
                    // The image load is started with Forget rather than awaited, so the controller
                    // is returned at once and its thumbnail arrives later under the request token
                    // current at creation.
                    controller.UpdateImage(_handler.RequestToken).Forget();
                    return controller;
                },
                list, setLoading, openDetails, setTotalCount, requestModels, model => model.ModelId,
                HomeScreenController.PageSize, HomeScreenController.PagesPerLoad, HomeScreenController.PagesPerLoad);
        }

        public void Clear() => _handler.Clear();

        public void Refresh(bool loadSavedPosition) => _handler.Refresh(loadSavedPosition);

        public void FetchMoreModels() => _handler.FetchMoreModels();

        public void Deactivate() => _handler.Deactivate();
    }
}
