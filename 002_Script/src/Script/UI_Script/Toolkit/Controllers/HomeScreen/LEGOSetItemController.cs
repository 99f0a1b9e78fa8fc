/*
 * Drives one set tile in a list whose item views can be swapped. Assigning ViewComponent detaches
 * the old view and clears its data, then attaches the new view and pushes the current data at
 * once. UpdateImage downloads the picture through the texture cache and pushes the data again. An
 * image press is passed on as OpenDetailsRequested. The name and part count come from the query
 * result given at construction.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using Script.Services;
using Script.Services.LEGOSetImport.Categories;
using Script.UI_Script.Toolkit.Views;
using UnityEngine;

namespace Script.UI_Script.Toolkit.Controllers.HomeScreen
{
    /// <summary>
    /// A set's tile: its name and part count, and its image from the catalogue's image address.
    /// </summary>
    public class LEGOSetItemController : ILEGOSetItemController
    {
        private readonly IWebCache<Texture2D> _textureCache;
        private readonly IExternalLinksService _externalLinksService;
        private ILEGOSetItemViewComponent _viewComponent;
        /// <summary>
        /// Null until a download succeeds, so the tile first shows without an image.
        /// </summary>
        private Texture2D _thumbnail;

        public LEGOSetItemController(LEGOSetQueryResultItem setInfo, IWebCache<Texture2D> textureCache, IExternalLinksService externalLinksService)
        {
            SetInfo = setInfo;
            _textureCache = textureCache;
            _externalLinksService = externalLinksService;
        }

        public event Action OpenDetailsRequested;

        public LEGOSetQueryResultItem SetInfo { get; }

        public ILEGOSetItemViewComponent ViewComponent
        {
            get => _viewComponent;
            set
            {
                // Assigning the same view again does nothing, so the handler is never subscribed
                // twice.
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

        /// <summary>
        /// The lists already give the name and part count, so only the image is left to load.
        /// </summary>
        public UniTask UpdateInfo(CancellationToken cancellationToken)
        {
            UpdateView();
            return UpdateImage(cancellationToken);
        }

        public async UniTask UpdateImage(CancellationToken cancellationToken)
        {
            // Without a configured image base address, no download is tried and the tile keeps no
            // image.
            if (!_externalLinksService.TryGetExternalLink(ExternalLinkKeyEnum.PriviNex_ItemImageURL, out var imageBaseUrl))
                return;

            // A trailing slash is trimmed from the base so the joined address has exactly one. The
            // file name is the set number plus .png, under SN/0.
            var texture = await _textureCache.GetOrDownload(string.Format("{0}/SN/0/{1}.png", imageBaseUrl.TrimEnd('/'), SetInfo.SetNumber));
            // Cancellation is only checked after the download ends; a cancelled request then
            // throws instead of updating the view.
            cancellationToken.ThrowIfCancellationRequested();
            // A null or destroyed texture counts as no image.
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

            _viewComponent.Data = new ILEGOSetItemViewComponent.InitializationData
            {
                Name = SetInfo.SetName,
                Thumbnail = _thumbnail,
                PartCount = SetInfo.PartCount
            };
        }
    }
}
