/*
 * Handles liking and unliking gallery models, and refreshes the liked state of a whole list of
 * items at once. A toggle first goes through the login dialog service. The update runs from one
 * callback, and the other callback only cancels the returned task. While an item is being toggled
 * it is kept in a set, so repeat presses are ignored and a bulk refresh leaves that item alone. A
 * toggle waits for any running bulk refresh before it sends its request. After a successful
 * request it adjusts the item's like count and flag and redraws the item, and a cancelled toggle
 * leaves the item's view untouched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using JetBrains.Annotations;
using NUnit.Framework;
using Script.Services;
using Studio.Application.Services;

namespace Script.UI_Script.Toolkit.Controllers.HomeScreen
{
    public class GalleryModelLikeStatusUpdater : IGalleryModelLikeStatusUpdater
    {
        private readonly IBffAccessTokenService _tokenService;
        private readonly IGalleryModelService _galleryModelService;
        private readonly IPriviNexLoginDialogService _loginDialogService;
        /// <summary>
        /// Holds the items whose toggle is in progress. An item is added at the start of
        /// UpdateLikeStatusAsync and removed in its finally block.
        /// </summary>
        private readonly HashSet<ICanToggleLikeStatus> _updatingLikeStatusSet = new HashSet<ICanToggleLikeStatus>();
        /// <summary>
        /// The running bulk refresh, or null when none is running. Toggles await it before they
        /// read the liked flag and send a request.
        /// </summary>
        private Task _updateLikeStatusTask;

        public GalleryModelLikeStatusUpdater(
            IBffAccessTokenService tokenService,
            IPriviNexLoginDialogService loginDialogService,
            IGalleryModelService galleryModelService)
        {
            _tokenService = tokenService;
            _loginDialogService = loginDialogService;
            _galleryModelService = galleryModelService;
        }

        /// <summary>
        /// The returned task succeeds when the update finishes or is skipped. It is cancelled on
        /// cancellation, or when the second login callback runs, and faulted if the service call
        /// throws.
        /// </summary>
        public UniTask ToggleModelLikeAsync(ICanToggleLikeStatus item, CancellationToken cancellationToken)
        {
            var source = new UniTaskCompletionSource();

            // Read before the dialog is shown, so the update can tell whether the user logged in
            // only to perform this like.
            var wasLoggedIn = _tokenService.IsLoggedIn;
            _loginDialogService.DoLoggedInAction(
                () => ToggleLikeWithCompletionSourceAsync(item, wasLoggedIn, source, cancellationToken).Forget(),
                () => source.TrySetCanceled());

            return source.Task;
        }

        /// <summary>
        /// Turns the update's outcome into the completion source's state. The Try methods do not
        /// throw if the source has already been settled.
        /// </summary>
        private async UniTask ToggleLikeWithCompletionSourceAsync(
            ICanToggleLikeStatus item,
            bool wasLoggedIn,
            UniTaskCompletionSource source,
            CancellationToken cancellationToken)
        {
            try
            {
                await UpdateLikeStatusAsync(item, wasLoggedIn, cancellationToken);
                source.TrySetResult();
            }
            catch (OperationCanceledException)
            {
                source.TrySetCanceled();
            }
            catch (Exception e)
            {
                source.TrySetException(e);
            }
        }

        private async UniTask UpdateLikeStatusAsync(
            ICanToggleLikeStatus item,
            bool wasLoggedIn,
            CancellationToken cancellationToken)
        {
            // Add returns false when the item is already being toggled. A second press during a
            // pending toggle is therefore ignored, and its task completes normally.
            if (!_updatingLikeStatusSet.Add(item))
                return;

            // The target state comes from the flag before any wait. The optimistic display set on
            // the next line and the request sent later therefore agree.
            var newLikeStatus = !item.ModelInfo.IsModelLiked;

            item.OverrideDisplayAsLiked = newLikeStatus;

            try
            {
                // Any running bulk refresh skips this item because the item is in the set, so the
                // flag read after this wait is not changed by that refresh.
                if (_updateLikeStatusTask != null)
                    await _updateLikeStatusTask;

                cancellationToken.ThrowIfCancellationRequested();

                var wasLiked = item.ModelInfo.IsModelLiked;

                // If they just logged in and already liked this model, don't change their status
                // just display that they like it
                if (!wasLoggedIn && wasLiked)
                    return;

                await _galleryModelService.UpdateLikeAsync(item.ModelInfo.ModelId, newLikeStatus, cancellationToken);

                cancellationToken.ThrowIfCancellationRequested();

                // For example, with LikeCount 10 and wasLiked false, the count becomes 11 and the
                // flag becomes true. The model is only changed after the service call succeeds.
                var likeDelta = wasLiked ? -1 : 1;
                item.ModelInfo.LikeCount += likeDelta;
                item.ModelInfo.IsModelLiked = newLikeStatus;

                cancellationToken.ThrowIfCancellationRequested();
            }
            finally
            {
                // Runs after success, the early return, cancellation or an error, so the item can
                // always be toggled again.
                _updatingLikeStatusSet.Remove(item);
                
                // The redraw clears the override, so the view shows the model's updated flag
                // again. On cancellation the view is left as it is, override included.
                if (!cancellationToken.IsCancellationRequested)
                    item.UpdateViewFromModelLikeStatus();
            }
        }

        /// <summary>
        /// Starts the refresh without awaiting it and stores its task, so toggles started meanwhile
        /// wait for it to finish.
        /// </summary>
        public void UpdateModelsLikedStatus(IReadOnlyList<ICanToggleLikeStatus> itemControllers,
            CancellationToken cancellationToken)
        {
            _updateLikeStatusTask = UpdateModelsLikedStatusAsync(itemControllers, cancellationToken);
        }

        private async Task UpdateModelsLikedStatusAsync(IReadOnlyList<ICanToggleLikeStatus> itemControllers,
            CancellationToken cancellationToken)
        {
            try
            {
                // A logged-in user gets every listed id checked in one service call. Otherwise
                // every item is marked as not liked.
                if (_tokenService.IsLoggedIn)
                {
                    var modelIdList = itemControllers.Select(x => x.ModelInfo.ModelId).ToList();
                    var likedStatuses = await _galleryModelService.AreLikedAsync(modelIdList, cancellationToken);

                    // Returning here still runs the finally block, which clears the stored task.
                    if (cancellationToken.IsCancellationRequested)
                        return;
                    
                    // The statuses are matched to the controllers by index, so both lists must
                    // have the same length and order.
                    Assert.IsTrue(likedStatuses.Length == itemControllers.Count);
                
                    for (var i = 0; i < itemControllers.Count; i++)
                    {
                        // Skips items with a toggle in progress, so the toggle's own result is not
                        // overwritten.
                        if (_updatingLikeStatusSet.Contains(itemControllers[i]))
                            continue;

                        itemControllers[i].ModelInfo.IsModelLiked = likedStatuses[i];
                        itemControllers[i].UpdateViewFromModelLikeStatus();
                    }
                }
                else
                {
                    foreach (var controller in itemControllers)
                    {
                        controller.ModelInfo.IsModelLiked = false;
                        controller.UpdateViewFromModelLikeStatus();
                    }
                }
            }
            finally
            {
                // Cleared however the refresh ends, so later toggles do not wait on a finished
                // task.
                _updateLikeStatusTask = null;
            }
        }
    }
}
