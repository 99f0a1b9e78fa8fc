/*
 * Fills the import success view with links to a set's building instructions. On construction it
 * starts fetching the instruction files for the set number and adds one list item per file. Each
 * item's cover image loads through a texture cache owned by this controller, and clicking an item
 * opens that file's URL. One cancellation source is shared by the fetch and every image load.
 * Closing the view cancels that source and clears the cache.
 */
#nullable enable
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using Script.Services;
using Script.Services.LEGOSetImport;
using Script.UI_Script.Toolkit.Views.LEGOSetImporter;
using Studio.LEGOAPI.Models;
using Studio.UI.Components;
using UnityEngine;
using Zenject;

namespace Script.UI_Script.Toolkit.Controllers.LEGOSetImporter
{
    public class LEGOSetImportSuccessController : ILEGOSetImportSuccessController
    {
        private readonly ILEGOSetImportSuccessView _view;
        /// <summary>
        /// Cancelled only by HandleViewClosed; the fetch and all image loads observe its token.
        /// </summary>
        private readonly CancellationTokenSource _cancellationTokenSource;
        private readonly ILEGOSetInfoService _setInfoService;
        private readonly IURLOpener _urlOpener;
        private readonly IWebCache<Texture2D> _textureCache;
        
        public string SetNumber { get; }

        public LEGOSetImportSuccessController(string setNumber, ILEGOSetImportSuccessView view,
            ILEGOSetInfoService setInfoService, IURLOpener urlOpener, IWebCache<Texture2D>.Factory textureCacheFactory)
        {
            SetNumber = setNumber;
            _view = view;
            _setInfoService = setInfoService;
            _urlOpener = urlOpener;
            _textureCache = textureCacheFactory.Create();

            _cancellationTokenSource = new CancellationTokenSource();

            _view.Closed += HandleViewClosed;

            UpdateInstructionLinksAsync(_cancellationTokenSource.Token).Forget();
        }

        private async UniTaskVoid UpdateInstructionLinksAsync(CancellationToken token)
        {
            // Clears old items and shows loading before the await, so the list never mixes results
            // from two fetches.
            _view.InstructionLinkList.ClearItems();

            _view.IsLoading = true;

            try
            {
                IReadOnlyList<BuildingInstructionFile>? files = await _setInfoService.GetBuildingInstructionsAsync(SetNumber, token);

                // Loading is switched off once the fetch returns, and again in finally, so it also
                // clears when the fetch throws or is cancelled.
                _view.IsLoading = false;

                // A null result leaves the list empty.
                if (files == null)
                {
                    return;
                }
                
                foreach (var file in files)
                {
                    var viewComponent = _view.InstructionLinkList.CreateItem();
                    LoadInstructionImageAsync(viewComponent, file.CoverUrl, token).Forget();

                    // Each closure captures its own file, because the foreach variable is fresh
                    // per iteration.
                    viewComponent.Clicked += () =>
                    {
                        viewComponent.IsCurrent = false;
                        _urlOpener.OpenURL(file.FileUrl);
                    };
                }
            }
            finally
            {
                _view.IsLoading = false;
            }
        }

        /// <summary>
        /// The download is not given the token; it is checked only afterwards, so a view closed
        /// mid-download gets no texture assigned.
        /// </summary>
        private async UniTaskVoid LoadInstructionImageAsync(IImageSlideViewComponent viewComponent, string imageUrl, CancellationToken cancellationToken)
        {
            var texture = await _textureCache.GetOrDownload(imageUrl);
            cancellationToken.ThrowIfCancellationRequested();

            viewComponent.Data = new ImageSlideData
            {
                Texture = texture
            };
        }

        private void HandleViewClosed()
        {
            // Cancelling stops pending fetch and image work from updating the view, and clearing
            // drops every texture this controller downloaded.
            _cancellationTokenSource.Cancel();
            _textureCache.ClearCache();
        }
    }
}
