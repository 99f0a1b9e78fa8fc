/*
 * Sets up a PagedModelHandler for gallery models and passes its paging calls straight through.
 * Every row controller shares one GalleryModelLikeStatusUpdater. Each controller starts loading
 * its thumbnail as soon as it is created, tied to the handler's current request token so that a
 * clear stops the load. Models are keyed by ModelId, and the page size and page counts come from
 * HomeScreenController.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Script.Services;
using Script.UI_Script.Toolkit.Views;
using Studio.Application.Services;
using Studio.DataModel.BackendData;
using Studio.UI.Components;
using UnityEngine;

namespace Script.UI_Script.Toolkit.Controllers.HomeScreen
{
    /// <summary>
    /// Pages of gallery models in a virtual list, each tile with its thumbnail and like button.
    /// </summary>
    public class PagedGalleryModelHandler
    {
        private readonly PagedModelHandler<GalleryModel, IGalleryItemViewComponent, IGalleryItemController> _handler;
        private readonly GalleryModelLikeStatusUpdater _likeStatusUpdater;

        public PagedGalleryModelHandler(
            IBffAccessTokenService tokenService,
            IPriviNexLoginDialogService loginDialogService,
            IGalleryItemController.Factory itemControllerFactory,
            IGalleryModelService galleryModelService,
            IVirtualListViewComponent<IGalleryItemViewComponent> list,
            IWebCache<Texture2D> textureCache,
            Action<bool> setLoading,
            Action<GalleryModel> openDetails,
            Action<int?> setTotalCount,
            Func<List<int>, int, UniTask<ModelResult<GalleryModel>>> requestModels)
        {
            _likeStatusUpdater = new GalleryModelLikeStatusUpdater(tokenService, loginDialogService, galleryModelService);
            // The initial page count equals the pages per load, so a refresh without a saved
            // position loads as many pages as one load-more.
            _handler = new PagedModelHandler<GalleryModel, IGalleryItemViewComponent, IGalleryItemController>(
                model =>
                {
                    var controller = itemControllerFactory.Create(model, _likeStatusUpdater, textureCache);
                    // _handler is read only when this callback runs at bind time, and by then the
                    // constructor has assigned it.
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

        /// <summary>
        /// Asks again which of the models made so far the user likes, as after a sign-in or out.
        /// </summary>
        public void UpdateLikedStatus()
        {
            // Only controllers that have already been created are included; rows never bound have
            // no controller.
            var controllers = _handler.Controllers.Cast<ICanToggleLikeStatus>().ToList();
            // With no controllers yet, the updater is not called at all.
            if (controllers.Count > 0)
            {
                _likeStatusUpdater.UpdateModelsLikedStatus(controllers, _handler.RequestToken);
            }
        }
    }
}
