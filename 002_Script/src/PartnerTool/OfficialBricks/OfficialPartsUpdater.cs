/*
 * Checks the server's official parts database against the time the local copy was last updated,
 * and installs the newer one if the user agrees. The steps run in this order: read both
 * timestamps, confirm with the user, download the zip into the cached application data directory,
 * delete the old bricks directory, unzip, delete the zip, then record the new update time.
 * Progress goes to the caller's callback as value, total and message. Any failure is logged and
 * shown in an error dialog by UpdateBricksAsync. The update time is recorded only when
 * installation finishes without an exception.
 */
using System;
using Cysharp.Threading.Tasks;
using PartnerTool.PartnerToolBackend;
using Script.Supports.StudioPath;
using Script.UI_Script.Toolkit.Views;
using Studio.Application.Services;
using UnityEngine;

namespace PartnerTool.OfficialBricks
{
    public class OfficialPartsUpdater : IOfficialPartsUpdater
    {
        private readonly IFileSystemService _fileSystemService;
        private readonly IPartnerToolApi _partnerToolApi;
        private readonly CachedApplicationDataDirectory _cachedApplicationDataDirectory;
        private readonly OfficialBricksDirectory _officialBricksDirectory;
        private readonly IOkayDialog.Factory _okayDialogFactory;
        private readonly IConfirmationDialog.Factory _confirmationDialogFactory;
        private readonly IOfficialPartsVersionChecker _officialPartsVersionChecker;

        public OfficialPartsUpdater(
            IFileSystemService fileSystemService,
            IPartnerToolApi partnerToolApi,
            CachedApplicationDataDirectory cachedApplicationDataDirectory,
            OfficialBricksDirectory officialBricksDirectory,
            IOkayDialog.Factory okayDialogFactory,
            IConfirmationDialog.Factory confirmationDialogFactory,
            IOfficialPartsVersionChecker officialPartsVersionChecker)
        {
            _officialPartsVersionChecker = officialPartsVersionChecker;
            _fileSystemService = fileSystemService;
            _partnerToolApi = partnerToolApi;
            _cachedApplicationDataDirectory = cachedApplicationDataDirectory;
            _officialBricksDirectory = officialBricksDirectory;
            _okayDialogFactory = okayDialogFactory;
            _confirmationDialogFactory = confirmationDialogFactory;
        }

        public async UniTask UpdateBricksAsync(Action<int, int, string> progressCallback)
        {
            try
            {
                progressCallback?.Invoke(10, 100, "Checking for official parts database update");
                var latestDatabase = await _partnerToolApi.GetBrickDatabaseFileLinkAsync();
                var lastLocalDate = _officialPartsVersionChecker.GetLastUpdateTimeUtc();
                // If no local time was ever recorded, the checker returns DateTime.MinValue, so
                // any server date counts as newer and the update is offered.
                if (lastLocalDate >= latestDatabase.UtcLastModified)
                {
                    progressCallback?.Invoke(100, 100, "Official bricks is already up to date");
                    return;
                }

                // Integer division rounds down to whole megabytes. For example, 5,500,000 bytes
                // gives 5371 and then 5, and anything under 1 MB is shown as 0 MB.
                var size = latestDatabase.Size / 1024 / 1024;
                var userApproval = await AskUserToUpdateAsync(size);
                if (!userApproval)
                {
                    progressCallback?.Invoke(100, 100, "Official parts database update skipped by user");
                    return;
                }

                await DownloadAndInstallNewBricks(progressCallback, latestDatabase.PresignedUrl);
                // This runs only after download and unzip succeed. A failure in either leaves the
                // old time, so the update is offered again next run.
                _officialPartsVersionChecker.UpdateLastUpdateTime();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                await ShowUserErrorAsync("Something went wrong while checking for official parts update.");
            }
        }

        /// <summary>
        /// The old bricks directory is deleted only after the download succeeds. A failed download
        /// leaves the installed bricks in place. Errors from the unzip step propagate without being
        /// wrapped, and the zip file is then left behind.
        /// </summary>
        private async UniTask DownloadAndInstallNewBricks(Action<int, int, string> progressCallback, string downloadUrl)
        {
            string downloadTo = System.IO.Path.Combine(_cachedApplicationDataDirectory.Path, "OfficialParts.zip");
            try
            {
                bool success = await _partnerToolApi.DownloadFileAsync(
                    downloadUrl,
                    downloadTo,
                    new Progress<float>((progress) =>
                    {
                        // The download reports a fraction. For example, 0.42 becomes 42 out of
                        // 100.
                        progressCallback?.Invoke(
                            (int)((progress * 100)),
                            100,
                            "Downloading latest official bricks");
                    }));
                if (!success)
                {
                    throw new Exception("Failed to download official bricks from the server.");
                }
            }
            catch (Exception e)
            {
                // Both a thrown error and a false result from the API end up rewrapped here, with
                // the original kept as the inner exception.
                throw new Exception("Failed to download official bricks", e);
            }

            progressCallback?.Invoke(50, 100, "Removing old bricks");
            // Yielding one player-loop tick before the synchronous delete gives the "Removing old
            // bricks" message a chance to show.
            await UniTask.Yield();
            if (_fileSystemService.DirectoryExists(_officialBricksDirectory.Path))
            {
                _fileSystemService.DeleteDirectory(_officialBricksDirectory.Path, true);
            }

            // The archive is extracted into the cached application data directory itself, not into
            // the official bricks path that was just deleted.
            await _fileSystemService.UnzipFileAsync(
                downloadTo,
                _cachedApplicationDataDirectory.Path,
                new Progress<Studio.DataModel.Info.BasicProgressData>((p) =>
                {
                    progressCallback?.Invoke(
                        p.ProgressValue,
                        p.Total,
                        "Installing latest official bricks");
                }));
            _fileSystemService.DeleteFile(downloadTo);
            progressCallback?.Invoke(100, 100, "Official bricks updated successfully");
        }

        /// <summary>
        /// userResponse starts at false. Closing the dialog without a Submitted event therefore
        /// counts as declining.
        /// </summary>
        private async UniTask<bool> AskUserToUpdateAsync(int packageSize)
        {
            var userResponse = false;
            var confirmationDialog = _confirmationDialogFactory.Create(
                new IConfirmationDialog.InitializationData
                {
                    Title = "Official parts update",
                    Content = $"The brick database has been updated. Do you want to install the update? Download size is {packageSize} MB.",
                    ConfirmButtonText = "Update",
                    CancelButtonText = "Not now"
                }
            );
            confirmationDialog.Submitted += (response) =>
            {
                userResponse = response;
            };
            // The handler has already stored the choice by the time the dialog finishes closing,
            // so the value read next reflects the user's answer.
            await confirmationDialog.AwaitClose();

            return userResponse;
        }

        private async UniTask ShowUserErrorAsync(string message)
        {
            var okayDialog = _okayDialogFactory.Create(
                new IOkayDialog.InitializationData
                {
                    Title = "Error",
                    Content = message
                }
            );
            await okayDialog.AwaitClose();
        }
    }
}
