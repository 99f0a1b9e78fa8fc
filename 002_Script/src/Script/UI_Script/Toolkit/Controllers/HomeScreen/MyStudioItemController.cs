/*
 * Drives one tile of a gallery model. Assigning ViewComponent resets the old view's data,
 * subscribes to the new view and fills it at once. An image press becomes OpenDetailsRequested.
 * UpdateImage fetches the model's thumbnail through FetchTextureForModel on the texture cache and
 * refreshes the view when a texture comes back.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using Script.Services;
using Script.UI_Script.Toolkit.Utility;
using Script.UI_Script.Toolkit.Views;
using Studio.DataModel.BackendData;
using UnityEngine;

namespace Script.UI_Script.Toolkit.Controllers.HomeScreen
{
    /// <summary>
    /// A tile of the user's own model: name, thumbnail, published or not and its last change.
    /// </summary>
    public class MyStudioItemController : IMyStudioItemController
    {
        private readonly GalleryModel _model;
        private readonly IWebCache<Texture2D> _textureCache;
        private IMyStudioItemViewComponent _viewComponent;
        /// <summary>
        /// Stays null, leaving the tile without an image, until a fetch returns a texture.
        /// </summary>
        private Texture2D _thumbnail;

        public MyStudioItemController(GalleryModel model, IWebCache<Texture2D> textureCache)
        {
            _model = model;
            _textureCache = textureCache;
        }

        public event Action OpenDetailsRequested;

        public IMyStudioItemViewComponent ViewComponent
        {
            get => _viewComponent;
            set
            {
                // Assigning the same view again is a no-op, which keeps a single
                // ImageButtonPressed subscription.
                if (_viewComponent == value)
                    return;

                if (_viewComponent != null)
                {
                    _viewComponent.ImageButtonPressed -= HandleImageButtonPressed;
                    _viewComponent.Data = default;
                }

                _viewComponent = value;

                if (_viewComponent != null)
                {
                    _viewComponent.ImageButtonPressed += HandleImageButtonPressed;
                    UpdateView();
                }
            }
        }

        public async UniTask UpdateImage(CancellationToken cancellationToken)
        {
            var texture = await _textureCache.FetchTextureForModel(_model, cancellationToken);
            // A missing or destroyed texture leaves the previous thumbnail in place.
            if (!texture)
                return;

            _thumbnail = texture;
            UpdateView();
        }

        private void HandleImageButtonPressed()
        {
            OpenDetailsRequested?.Invoke();
        }

        private void UpdateView()
        {
            if (_viewComponent == null)
                return;

            // Every push carries all fields, so the view shows the model's state as it is at the
            // time of the call.
            _viewComponent.Data = new IMyStudioItemViewComponent.InitializationData
            {
                Name = _model.ModelName,
                Thumbnail = _thumbnail,
                IsPublished = _model.IsPublished,
                ModifiedDate = _model.ModifiedDate
            };
        }
    }
}
