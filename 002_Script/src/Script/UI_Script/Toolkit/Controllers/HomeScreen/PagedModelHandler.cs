/*
 * Keeps the state for a paged virtual list: the models loaded so far, one controller per key, and
 * the controllers bound to visible rows. Requests go through requestModels with 1-based page
 * numbers and the page size. Results are appended in page order, and then the list's item count is
 * updated. One CancellationTokenSource lives from the first load until Clear or Deactivate, and a
 * result that arrives after that is dropped. The list calls BindItem and UnbindItem, which the
 * constructor registers, as rows appear and disappear.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.UI.Components;
using UnityEngine;

namespace Script.UI_Script.Toolkit.Controllers.HomeScreen
{
    /// <summary>
    /// Fills a virtual list page by page: it asks for the first pages on a refresh and for more on
    /// each load-more, keeps one controller per model (by key) and hands the list's item views to
    /// the controllers of the rows shown. A refresh that keeps the position asks again for as many
    /// pages as were loaded before.
    /// </summary>
    public class PagedModelHandler<TModel, TView, TController>
        where TController : class, ISwappableController<TView>, IModelController
    {
        private readonly Func<TModel, TController> _createController;
        private readonly IVirtualListViewComponent<TView> _list;
        private readonly Action<bool> _setLoading;
        private readonly Action<TModel> _openDetails;
        private readonly Action<int?> _setTotalCount;
        private readonly Func<List<int>, int, UniTask<ModelResult<TModel>>> _requestModels;
        private readonly Func<TModel, object> _getKey;
        private readonly int _pageSize;
        private readonly int _pagesPerLoad;
        private readonly int _initialPageCount;
        private readonly List<TModel> _models = new List<TModel>();
        /// <summary>
        /// One controller per model key. A controller is kept after unbinding so scrolling back
        /// reuses it, and only Clear disposes it. Models with the same key share one controller.
        /// </summary>
        private readonly Dictionary<object, TController> _controllers = new Dictionary<object, TController>();
        /// <summary>
        /// Row index to the controller currently showing that row.
        /// </summary>
        private readonly Dictionary<int, TController> _boundControllers = new Dictionary<int, TController>();
        /// <summary>
        /// Created by the first load after a cancel and shared by later loads until the next
        /// cancel.
        /// </summary>
        private CancellationTokenSource _requestCancellationTokenSource;
        /// <summary>
        /// Highest page number appended so far; FetchMoreModels continues from the page after it.
        /// </summary>
        private int _loadedPageCount;
        /// <summary>
        /// Written only by Deactivate and read by a refresh that keeps its position.
        /// </summary>
        private int _savedPageCount;
        /// <summary>
        /// Null means the total is unknown, and while it is null HasMore stays true.
        /// </summary>
        private int? _totalCount;
        private bool _isLoading;

        public PagedModelHandler(Func<TModel, TController> createController, IVirtualListViewComponent<TView> list,
            Action<bool> setLoading, Action<TModel> openDetails, Action<int?> setTotalCount,
            Func<List<int>, int, UniTask<ModelResult<TModel>>> requestModels, Func<TModel, object> getKey,
            int pageSize, int pagesPerLoad, int initialPageCount)
        {
            _createController = createController;
            _list = list;
            _setLoading = setLoading;
            _openDetails = openDetails;
            _setTotalCount = setTotalCount;
            _requestModels = requestModels;
            _getKey = getKey;
            _pageSize = pageSize;
            _pagesPerLoad = pagesPerLoad;
            _initialPageCount = initialPageCount;
            _list.BindAction = BindItem;
            _list.UnbindAction = UnbindItem;
        }

        /// <summary>
        /// The controllers made so far, in the order of their models.
        /// </summary>
        public IReadOnlyList<TController> Controllers =>
            _models.Select(m => _controllers.TryGetValue(_getKey(m), out var c) ? c : null).Where(c => c != null).ToList();

        /// <summary>
        /// Example: 40 models with a total of 40 give false; with no total yet the result is true.
        /// </summary>
        public bool HasMore => !_totalCount.HasValue || _models.Count < _totalCount.Value;

        public void Clear()
        {
            // Cancelling first makes a load still in flight drop its result instead of appending
            // to the emptied list.
            CancelRequest();
            foreach (var controller in _boundControllers.Values)
            {
                // Views are detached before their controllers are disposed.
                controller.ViewComponent = default;
            }
            _boundControllers.Clear();
            foreach (var controller in _controllers.Values)
            {
                (controller as IDisposable)?.Dispose();
            }
            _controllers.Clear();
            _models.Clear();
            _loadedPageCount = 0;
            _totalCount = null;
            _list.Clear();
            _setTotalCount(null);
            SetLoading(false);
        }

        public void Refresh(bool loadSavedPosition)
        {
            Clear();
            // Example: with an initial count of 2 and 5 pages saved, keeping the position asks for
            // pages 1 to 5. With only 1 page saved, or without keeping the position, it asks for
            // pages 1 and 2.
            var pageCount = loadSavedPosition ? Math.Max(_savedPageCount, _initialPageCount) : _initialPageCount;
            LoadPagesAsync(Enumerable.Range(1, pageCount).ToList()).Forget();
        }

        public void FetchMoreModels()
        {
            // Only one load runs at a time, and nothing more is requested once the total is
            // reached.
            if (_isLoading || !HasMore)
            {
                return;
            }

            // Example: with 3 pages loaded and 2 pages per load, this asks for pages 4 and 5.
            LoadPagesAsync(Enumerable.Range(_loadedPageCount + 1, _pagesPerLoad).ToList()).Forget();
        }

        public void Deactivate()
        {
            // Saves the loaded page count for the next Refresh(true). Models and controllers stay
            // until a clear.
            _savedPageCount = _loadedPageCount;
            CancelRequest();
            SetLoading(false);
        }

        /// <summary>
        /// The token of the current request, cancelled by the next clear.
        /// </summary>
        public CancellationToken RequestToken => _requestCancellationTokenSource?.Token ?? CancellationToken.None;

        private void CancelRequest()
        {
            _requestCancellationTokenSource?.Cancel();
            _requestCancellationTokenSource?.Dispose();
            _requestCancellationTokenSource = null;
        }

        private async UniTaskVoid LoadPagesAsync(List<int> pages)
        {
            // Reuses the live source if there is one. Holding it in a local lets the check below
            // see a cancel even after the field has been reset or replaced.
            var cancellationTokenSource = _requestCancellationTokenSource ??= new CancellationTokenSource();
            SetLoading(true);
            ModelResult<TModel> result;
            try
            {
                // Errors other than cancellation are logged and treated like an empty result; a
                // cancellation exception is not caught here.
                result = await _requestModels(pages, _pageSize);
            }
            catch (Exception e) when (!(e is OperationCanceledException))
            {
                Debug.LogException(e);
                result = null;
            }

            // A load cancelled in the meantime returns without touching the loading state or the
            // lists, since Clear or Deactivate has already reset them.
            if (cancellationTokenSource.IsCancellationRequested)
            {
                return;
            }

            SetLoading(false);
            // On failure the loading flag is cleared but the loaded page count stays, so the next
            // load-more asks for the same pages again.
            if (result?.ModelPages == null)
            {
                return;
            }

            _totalCount = result.TotalCount;
            // Pages are taken in request order and stop at the first missing one, so no later page
            // is appended after a gap.
            foreach (var page in pages)
            {
                if (!result.ModelPages.TryGetValue(page, out var models))
                {
                    break;
                }

                _models.AddRange(models);
                _loadedPageCount = page;
                // A short page marks the end, and the total becomes the count loaded, overriding
                // the server's figure. For example, pages of 20 with only 7 models on page 3 set
                // the total to 47.
                if (models.Length < _pageSize)
                {
                    _totalCount = _models.Count;
                    break;
                }
            }

            // Setting the item count lets the list bind rows for the new models.
            _list.ItemCount = _models.Count;
            _setTotalCount(_totalCount);
        }

        private void SetLoading(bool isLoading)
        {
            _isLoading = isLoading;
            _setLoading(isLoading);
        }

        private void BindItem(TView view, int index)
        {
            // Rows the list asks for outside the loaded range are ignored.
            if (index < 0 || index >= _models.Count)
            {
                return;
            }

            var model = _models[index];
            var key = _getKey(model);
            if (!_controllers.TryGetValue(key, out var controller))
            {
                controller = _createController(model);
                // The model is captured, so the details that open belong to the model this
                // controller was made for.
                controller.OpenDetailsRequested += () => _openDetails(model);
                _controllers[key] = controller;
            }

            controller.ViewComponent = view;
            _boundControllers[index] = controller;
        }

        private void UnbindItem(TView view, int index)
        {
            // An index that was never bound, or that BindItem ignored, is skipped.
            if (_boundControllers.Remove(index, out var controller))
            {
                controller.ViewComponent = default;
            }
        }
    }
}
