/*
 * Uploads a wanted list after the user logs in, then opens the returned page.
 * UploadInteractivelyAsync returns a task that completes once the page is opened. The task is
 * cancelled when login is declined or the user gives up after a failure. A failed upload shows a
 * try-again dialog that reruns the upload with the same completion source. A success with unknown
 * items first shows a notice before opening the URL, and each attempt reports one analytics event
 * with its outcome.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Script.PriviNex.Analytics;
using Script.UI_Script.PopUpDialog;
using Script.UI_Script.Toolkit.Views;
using Studio.Application.Mapping;
using Studio.BFF.API;
using Studio.BFF.Model;
using Studio.Common.Client;
using Studio.DataModel.BackendData;
using UnityEngine;

namespace Script.Services.WantedLists
{
    public class WantedListUploadService : IWantedListUploadService
    {
        private readonly IPriviNexLoginDialogService _loginDialogService;
        private readonly IWantedListAPI _wantedListAPI;
        private readonly IURLOpener _urlOpener;
        private readonly IStudioAnalyticsService _studioAnalyticsService;
        private readonly IOkayDialog.Factory _okayDialogFactory;
        private readonly ITryAgainDialog.Factory _tryAgainDialogFactory;

        /// <summary>
        /// The format slots are the count of unknown items, then "part" or "parts".
        /// </summary>
        private const string k_UnknownPartsMessage = "This model includes {0} custom {1} missing BL item no. They won't be added to wanted list.";
        
        public WantedListUploadService(IPriviNexLoginDialogService loginDialogService, IWantedListAPI wantedListAPI, IURLOpener urlOpener, IStudioAnalyticsService studioAnalyticsService,
            IOkayDialog.Factory okayDialogFactory, ITryAgainDialog.Factory tryAgainDialogFactory)
        {
            _loginDialogService = loginDialogService;
            _wantedListAPI = wantedListAPI;
            _urlOpener = urlOpener;
            _studioAnalyticsService = studioAnalyticsService;
            _okayDialogFactory = okayDialogFactory;
            _tryAgainDialogFactory = tryAgainDialogFactory;
        }
        
        public UniTask UploadInteractivelyAsync(WantedList wantedList, AddToWantedListMode mode)
        {
            var tcs = new UniTaskCompletionSource();
            // Completing login starts the upload fire-and-forget; declining login cancels the
            // returned task.
            _loginDialogService.DoLoggedInAction(() => UploadAndOpenWantedListLoggedIn(wantedList, mode, tcs).Forget(),
                                                 () => tcs.TrySetCanceled());
            return tcs.Task;
        }

        private static readonly ITryAgainDialog.InitializationData s_TryAgainData = new ITryAgainDialog.InitializationData
        {
            Title = "Add to Wanted List Error Notification",
            Content = "Failed to add to wanted list. Do you want to try again?"
        };

        private async UniTask UploadAndOpenWantedListLoggedIn(WantedList wantedList, AddToWantedListMode mode, UniTaskCompletionSource tcs)
        {
            try
            {
                // convert to API model
                var wantedItems = wantedList.MapToBFFItemList();
                // The request carries the list's name and its mapped items.
                var requestDTO = new UploadWantedListRequestDTO(wantedList.Name, wantedItems);

                var success = false;
                // upload the list
                try
                {
                    var response = await _wantedListAPI.PostWantedListUploadAsync(requestDTO);
                    response.EnsureSuccessStatusCode();
                    // success turns true only after both the request and the status check finish
                    // without throwing.
                    success = true;
                    // An exception from the success handler is also caught below and shows the
                    // retry dialog, even though analytics reports success.
                    HandleSuccessfulWantedListUpload(wantedList, response.Data, tcs);
                }
                finally
                {
                    // Runs on both outcomes, so each attempt, retries included, reports exactly
                    // one event.
                    _studioAnalyticsService.ReportAnalyticsEvent(new AddToWantedListAnalyticsEvent(success, mode));
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                HandleFailedWantedListUpload(wantedList, mode, tcs);
            }
        }

        private void HandleFailedWantedListUpload(WantedList wantedList, AddToWantedListMode mode, UniTaskCompletionSource tcs)
        {
            // Each retry reuses the same completion source, so the caller's task ends only on a
            // final success or a decline.
            _tryAgainDialogFactory.Create(s_TryAgainData).Submitted += retry =>
            {
                if (retry)
                {
                    UploadAndOpenWantedListLoggedIn(wantedList, mode, tcs).Forget();
                }
                else
                {
                    tcs.TrySetCanceled();
                }
            };
        }

        private void HandleSuccessfulWantedListUpload(WantedList wantedList, UploadWantedListResponseDTO response, UniTaskCompletionSource tcs)
        {
            var numberOfUnknownItems = wantedList.NumberOfUnknownItems;
            // For example, 1 gives "part", while 0 or 3 gives "parts".
            string partWord = numberOfUnknownItems == 1 ? "part" : "parts";

            switch (numberOfUnknownItems)
            {
                // With no unknown items, the URL opens and the task completes immediately.
                case 0:
                    _urlOpener.OpenURL(response.CompleteUploadUrl);
                    tcs.TrySetResult();
                    break;
                default:
                    var messageContent = string.Format(k_UnknownPartsMessage, numberOfUnknownItems, partWord);
                    // Otherwise the URL opens and the task completes only when the notice closes;
                    // for example, 2 unknown items shows "This model includes 2 custom parts ...".
                    _okayDialogFactory.Create(new IOkayDialog.InitializationData
                                      {
                                          Title = "Notification",
                                          Content = messageContent
                                      }).Closed += () =>
                    {
                        _urlOpener.OpenURL(response.CompleteUploadUrl);
                        tcs.TrySetResult();
                    };
                    break;
            }
        }
    }
}
