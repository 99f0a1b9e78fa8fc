/*
 * Runs the import-success view for one set number. The constructor starts loading the set's
 * building instruction files and fills the view's link list with one item per file. Each item gets
 * a cover image from a web texture cache and opens the file's URL when clicked. Closing the view
 * cancels the token shared by these tasks and clears the texture cache.
 */
using System.Threading;
using Cysharp.Threading.Tasks;
using Script.UI_Script.Toolkit.Views.LEGOSetImporter;
using Studio.Application.Services.Backend;
using Studio.Application.Services.LEGOSetImport;
using Studio.DataModel.BackendData;
using Studio.Presentation.UI.Presenters;
using Studio.UI.Components;
using Studio.UI.Handler;
using UnityEngine;
using Zenject;

namespace Script.UI_Script.Toolkit.Controllers.LEGOSetImporter
{
    public class LEGOSetImportSuccessPresenter : ILEGOSetImportSuccessPresenter
    {
        private readonly ILEGOSetImportSuccessView _view;
        private readonly CancellationTokenSource _cancellationTokenSource;
        private readonly ILEGOSetInfoService _setInfoService;
        private readonly ILinkHandler _linkHandler;
        private readonly IWebCache<Texture2D> _textureCache;
        
        public string SetNumber { get; }

        public LEGOSetImportSuccessPresenter(
            string setNumber,
            ILEGOSetImportSuccessView view,
            ILEGOSetInfoService setInfoService,
            ILinkHandler linkhandler,
            IWebCache<Texture2D>.Factory textureCacheFactory)
        {
            SetNumber = setNumber;
            _view = view;
            _setInfoService = setInfoService;
            _linkHandler = linkhandler;
            // The cache comes from the factory and is cleared when the view closes.
            _textureCache = textureCacheFactory.Create();
            
            _cancellationTokenSource = new CancellationTokenSource();
            _view.Closed += HandleViewClosed;
            
            UpdateInstructionLinksAsync(_cancellationTokenSource.Token).Forget();
        }

        private async UniTaskVoid UpdateInstructionLinksAsync(CancellationToken token)
        {
            // Empties the list and shows the loading state before the request. The finally block
            // turns loading off even if the request throws or is cancelled.
            _view.InstructionLinkList.ClearItems();
            _view.IsLoading = true;
            try
            {
                var files = await _setInfoService.GetBuildingInstructionsAsync(SetNumber, token);
                _view.IsLoading = false;

                // A null result leaves the list empty and shows no error.
                if (files == null)
                {
                    return;
                }
                
                foreach (var file in files)
                {
                    var viewComponent = _view.InstructionLinkList.CreateItem(new ImageSlideData());
                    // Image loads are started without being awaited, so the items appear first
                    // with empty data and each gets its texture when its download finishes.
                    LoadInstructionImageAsync(viewComponent, file.CoverUrl, token).Forget();
                    viewComponent.Clicked += () =>
                    {
                        // Resets the item's current state before the link is opened.
                        viewComponent.IsCurrent = false;
                        _linkHandler.OpenLink(file.FileUrl);
                    };
                }
            }
            finally
            {
                _view.IsLoading = false;
            }
        }

        private async UniTaskVoid LoadInstructionImageAsync(IImageSlideViewComponent viewComponent, string imageUrl,
            CancellationToken cancellationToken)
        {
            // The download gets no token and cancellation is only checked after it returns. After
            // close, the assignment below is skipped, but the download still runs to the end.
            var texture = await _textureCache.GetOrDownload(imageUrl);
            cancellationToken.ThrowIfCancellationRequested();

            viewComponent.Data = new ImageSlideData
            {
                Texture = texture
            };
        }

        private void HandleViewClosed()
        {
            // Cancels both the instruction request and the pending image assignments.
            _cancellationTokenSource.Cancel();
            _textureCache.ClearCache();
        }
    }
}
