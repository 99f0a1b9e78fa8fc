/*
 * Connects one gallery model to a view component that can be swapped out, and keeps the view's
 * name, like count, thumbnail, liked state and downloadable flag up to date. Whenever one of them
 * changes, the view gets a fresh data object. When the view is swapped, the old view's button
 * handlers are removed and its data is cleared before the new view is wired up, so one view can be
 * reused for different items. A like press goes to the shared like-status updater. The updater
 * sets OverrideDisplayAsLiked so the change shows at once, and later calls
 * UpdateViewFromModelLikeStatus to remove it. An image press raises OpenDetailsRequested. Dispose
 * cancels the token shared by the thumbnail fetch and any pending like toggles.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using JetBrains.Annotations;
using Script.Services;
using Script.UI_Script.Toolkit.Utility;
using Script.UI_Script.Toolkit.Views;
using Script.UI_Script.Toolkit.Views.HomeScreen;
using Studio.Application.Services;
using Studio.DataModel.BackendData;
using UnityEngine;

namespace Script.UI_Script.Toolkit.Controllers.HomeScreen
{
    public class GalleryItemController : IGalleryItemController, ICanToggleLikeStatus, ISwappableController<IGalleryItemViewComponent>, IModelController, IDisposable
    {
        /// <summary>
        /// Assigning the same view again does nothing. A new view is filled in straight away, so it
        /// shows the current state and any thumbnail already loaded.
        /// </summary>
        public IGalleryItemViewComponent ViewComponent
        {
            get => _viewComponent;
            set
            {
                if (_viewComponent == value)
                    return;

                if (_viewComponent != null)
                {
                    _viewComponent.LikeButtonPressed -= HandleViewComponentLikeButtonPressed;
                    _viewComponent.ImageButtonPressed -= HandleViewComponentImageButtonPressed;
                    // Clears the data of the view being released, so a view reused for another
                    // item never shows this model's values.
                    _viewComponent.Data = default;
                }

                _viewComponent = value;

                if (_viewComponent != null)
                {
                    _viewComponent.LikeButtonPressed += HandleViewComponentLikeButtonPressed;
                    _viewComponent.ImageButtonPressed += HandleViewComponentImageButtonPressed;
                    UpdateViewInternal();
                }
            }
        }

        public event Action OpenDetailsRequested;
        public GalleryModel ModelInfo { get; }

        /// <summary>
        /// When null, the view shows ModelInfo.IsModelLiked. When set, this value is shown instead
        /// until UpdateViewFromModel clears it. The like updater sets it for the time a toggle is
        /// in progress.
        /// </summary>
        public bool? OverrideDisplayAsLiked
        {
            get => _overrideDisplayAsLiked;
            set
            {
                if (_overrideDisplayAsLiked == value)
                    return;

                _overrideDisplayAsLiked = value;
                UpdateViewInternal();
            }
        }

        /// <summary>
        /// Cancelled in Dispose. It stops both the thumbnail fetches and the like toggles started
        /// by this controller.
        /// </summary>
        private readonly CancellationTokenSource _disposeCancellationTokenSource = new CancellationTokenSource();
        private IGalleryItemViewComponent _viewComponent;
        private readonly IGalleryModelLikeStatusUpdater _likeStatusUpdater;
        private readonly IWebCache<Texture2D> _textureCache;
        private readonly IPriviNexLoginDialogService _loginDialogService;
        private readonly IBffAccessTokenService _tokenService;
        private bool? _overrideDisplayAsLiked;
        /// <summary>
        /// Stays null until UpdateImage gets a texture. A failed or empty fetch does not replace an
        /// existing thumbnail.
        /// </summary>
        [CanBeNull] private Texture2D _thumbnail;

        public GalleryItemController(IPriviNexLoginDialogService loginDialogService, IBffAccessTokenService tokenService, GalleryModel modelInfo, IGalleryModelLikeStatusUpdater likeStatusUpdater, IWebCache<Texture2D> textureCache)
        {
            _likeStatusUpdater = likeStatusUpdater;
            _loginDialogService = loginDialogService;
            _tokenService = tokenService;
            ModelInfo = modelInfo;
            _textureCache = textureCache;
        }

        /// <summary>
        ///     Request an image for this model; assigns it when the requests completes, and the visual controller has been set.
        /// </summary>
        /// <param name="cancellationToken"> Cancels the image request.</param>
        public async UniTask UpdateImage(CancellationToken cancellationToken)
        {
            // A linked token, so the fetch stops when either the caller's token or Dispose
            // cancels.
            var linkedToken = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _disposeCancellationTokenSource.Token);
            Texture2D tex = await ImageUtility.FetchTextureForModel(_textureCache, ModelInfo, linkedToken.Token);
            // Unity's object truth test treats both a null texture and a destroyed texture as
            // false. In that case the current thumbnail and view are left unchanged.
            if (!tex)
                return;

            _thumbnail = tex;
            UpdateViewInternal();
        }

        private void HandleViewComponentLikeButtonPressed()
        {
            // The returned task is not awaited. The updater handles the display itself, through
            // OverrideDisplayAsLiked and UpdateViewFromModelLikeStatus.
            _likeStatusUpdater.ToggleModelLikeAsync(this, _disposeCancellationTokenSource.Token).Forget();
        }

        private void HandleViewComponentImageButtonPressed()
        {
            OpenDetailsRequested?.Invoke();
        }

        public void UpdateViewFromModel()
        {
            // Dropping the override before redrawing makes the view fall back to the model's
            // stored liked flag.
            _overrideDisplayAsLiked = null;
            UpdateViewInternal();
        }

        public void UpdateViewFromModelLikeStatus()
        {
            UpdateViewFromModel();
        }

        private void UpdateViewInternal()
        {
            if (_viewComponent == null)
                return;

            // A new data object is built on every update. For example, if the override is true and
            // ModelInfo.IsModelLiked is false, IsLikedByMe is true until the override is cleared.
            _viewComponent.Data = new IGalleryItemViewComponent.InitializationData
            {
                Name = ModelInfo.ModelName,
                LikeCount = ModelInfo.LikeCount,
                Thumbnail = _thumbnail,
                IsLikedByMe = _overrideDisplayAsLiked ?? ModelInfo.IsModelLiked,
                IsDownloadable = ModelInfo.IsDownloadable,
            };
        }
        
        public void Dispose()
        {
            // Cancel comes before Dispose, because cancelling a token source that has already been
            // disposed throws.
            _disposeCancellationTokenSource.Cancel();
            _disposeCancellationTokenSource.Dispose();
        }
    }
}
