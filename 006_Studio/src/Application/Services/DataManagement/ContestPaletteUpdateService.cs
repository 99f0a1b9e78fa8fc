/*
 * Keeps a local copy of contest palettes and their optional parts data in step with a contest list
 * fetched from a server. UpdateContestPaletteAsync runs the whole pass: it fetches the server
 * list, reads the local record (ContestInfo.txt), and works out which active contests are new or
 * changed. It then deletes palette files that are no longer wanted, downloads the new ones, and
 * rewrites the local record. The record is what later runs compare against, so a contest only
 * counts as installed once its downloads succeeded and the record was written.
 */
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Studio.Application.Services.DataManagement;
using Studio.DataModel.BackendData;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Zenject;

namespace Studio.Application.Services.DataManagement
{
    public class ContestPaletteUpdateService : IContestPaletteUpdateService
    {
        private readonly INetworkFileService _networkFileService;
        private readonly IFileSystemService _fileSystemService;

        /// <summary>
        /// Both values are checked for null in the constructor, so the derived paths below never
        /// start from null.
        /// </summary>
        private string ServerURL { get; }
        private string LocalContestInfoFolderPath { get; }
        private string LocalContestInfoFilePath =>
            $"{LocalContestInfoFolderPath}{Path.DirectorySeparatorChar}ContestInfo.txt";

        /// <summary>
        /// The trailing separator matters because DownLoadPaletteAsync appends PaletteName to this
        /// path directly.
        /// </summary>
        private string LocalContestPaletteFolderPath =>
            $"{LocalContestInfoFolderPath}{Path.DirectorySeparatorChar}palettes{Path.DirectorySeparatorChar}";

        private string LocalContestPartsDataFolderPath =>
            $"{LocalContestInfoFolderPath}{Path.DirectorySeparatorChar}submodelparts{Path.DirectorySeparatorChar}";

        public ContestPaletteUpdateService(string serverURL, string localContestInfoFolderPath,
            INetworkFileService networkFileService, IFileSystemService fileSystemService)
        {
            ServerURL = serverURL;
            LocalContestInfoFolderPath = localContestInfoFolderPath;
            _networkFileService = networkFileService;
            _fileSystemService = fileSystemService;

            // The values are assigned first and only then checked, so a missing configuration
            // fails at construction time rather than on the first update.
            if (ServerURL == null || LocalContestInfoFolderPath == null)
            {
                throw new ZenjectException("Server URL or Local Contest palette folder path is not configured.");
            }
        }

        public async UniTask UpdateContestPaletteAsync(CancellationToken cancellationToken)
        {
            List<ContestInfo> contestInfoListFromServer;
            // Only a failure to fetch or parse the server list aborts the pass, and it leaves
            // local files and the record untouched; cancellation is rethrown so the caller sees
            // it.
            try
            {
                contestInfoListFromServer = await GetContestInfoListFromServerAsync();
                cancellationToken.ThrowIfCancellationRequested();
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Debug.LogError("Failed to get contest info from the server. Skip updating Contest Palette data.");
                Debug.LogException(ex);
                return;
            }

            var contestInfoListFromLocal = GetContestInfoListFromLocal();

            var newContestInfoListFromServer =
                FindNewContestInfoList(contestInfoListFromServer, contestInfoListFromLocal);

            // Deletion runs before any download, so files for new or changed contests are removed
            // here and then rewritten by DownLoadPaletteAsync.
            DeleteOutdatedContestPalette(contestInfoListFromServer, newContestInfoListFromServer);

            if (!Directory.Exists(LocalContestInfoFolderPath))
            {
                Directory.CreateDirectory(LocalContestInfoFolderPath);
            }

            if (!Directory.Exists(LocalContestPaletteFolderPath))
            {
                Directory.CreateDirectory(LocalContestPaletteFolderPath);
            }

            if (!Directory.Exists(LocalContestPartsDataFolderPath))
            {
                Directory.CreateDirectory(LocalContestPartsDataFolderPath);
            }

            var failedContestInfoList = await DownLoadPaletteAsync(newContestInfoListFromServer, cancellationToken);

            // A contest whose palette or parts data failed to download stays out of the local record, so it is fetched again.
            contestInfoListFromServer.RemoveAll(failedContestInfoList.Contains);

            // The record holds the full server list, inactive contests included, minus the
            // failures; this is the baseline FindNewContestInfoList compares against on the next
            // run.
            UpdateLocalContestInfo(contestInfoListFromServer);
        }

        /// <summary>
        /// Builds a keep-set of trimmed, lower-cased names of active server contests, subtracts the
        /// new ones, and deletes every file in the palettes folder not in that set. Example: active
        /// A and B, with B new, gives {a}, so local files a, b and c lose b and c. An empty server
        /// list deletes every palette file. The submodelparts folder is never touched here.
        /// </summary>
        private void DeleteOutdatedContestPalette(List<ContestInfo> contestInfoListFromServer,
            List<ContestInfo> newContestInfoListFromServer)
        {
            if (!Directory.Exists(LocalContestPaletteFolderPath))
            {
                return;
            }

            var allLocalPaletteNames = new HashSet<string>();

            foreach (var contestInfo in contestInfoListFromServer)
            {
                if (contestInfo.IsActive)
                {
                    allLocalPaletteNames.Add(contestInfo.PaletteName.Trim().ToLower());
                }
            }

            foreach (var contestInfo in newContestInfoListFromServer)
            {
                allLocalPaletteNames.Remove(contestInfo.PaletteName.Trim().ToLower());
            }

            var localFiles = Directory.GetFiles(LocalContestPaletteFolderPath);
            foreach (var localFile in localFiles)
            {
                // File names are lower-cased so the match ignores case in the same way as the
                // keys.
                var file = Path.GetFileName(localFile).ToLower();
                if (!allLocalPaletteNames.Contains(file))
                {
                    File.Delete(localFile);
                }
            }
        }

        /// <summary>
        /// Returns active server contests that the local record lacks or that IsTheSameContest says
        /// differ. Names are matched after ToLower and Trim, so "Foo " and "foo" count as one
        /// contest.
        /// </summary>
        private List<ContestInfo> FindNewContestInfoList(List<ContestInfo> contestInfoListFromServer,
            List<ContestInfo> contestInfoListFromLocal)
        {
            List<ContestInfo> res = new List<ContestInfo>();
            Dictionary<string, ContestInfo> serverMap = new Dictionary<string, ContestInfo>();

            foreach (var contestInfo in contestInfoListFromServer)
            {
                if (contestInfo.IsActive)
                {
                    var key = contestInfo.PaletteName.ToLower().Trim();
                    // TryAdd keeps the first active contest for a duplicate name and ignores the
                    // rest.
                    serverMap.TryAdd(key, contestInfo);
                }
            }

            // With an empty local record nothing is removed, so every active server contest is
            // returned as new.
            foreach (var contestInfo in contestInfoListFromLocal)
            {
                var key = contestInfo.PaletteName.ToLower().Trim();

                if (serverMap.TryGetValue(key, out var serverContestInfo))
                {
                    if (serverContestInfo.IsTheSameContest(contestInfo))
                    {
                        serverMap.Remove(key);
                    }
                }
            }

            res.AddRange(serverMap.Values);
            return res;
        }

        /// <summary>
        /// Downloads contests one at a time and returns those whose palette or parts data failed. A
        /// contest can be added twice when both steps fail; the caller removes entries by Contains,
        /// so duplicates do not matter.
        /// </summary>
        private async UniTask<List<ContestInfo>> DownLoadPaletteAsync(List<ContestInfo> newContestInfoListFromServer,
            CancellationToken cancellationToken)
        {
            var failedContestInfoList = new List<ContestInfo>();
            foreach (var contestInfo in newContestInfoListFromServer)
            {
                try
                {
                    // The palette request uses a 10-second timeout. The file is written under its
                    // raw PaletteName, not the trimmed, lower-cased key used for comparisons.
                    var paletteContent =
                        await _networkFileService.GetStringFromURLAsync(contestInfo.PaletteURL, cancellationToken, 10);
                    await File.WriteAllTextAsync(LocalContestPaletteFolderPath + contestInfo.PaletteName, paletteContent,
                        cancellationToken);
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    failedContestInfoList.Add(contestInfo);
                    Debug.LogError("Failed to download contest palette " + contestInfo.PaletteName +
                                   " from the server.");
                    Debug.LogException(ex);
                }

                // Parts data is optional. When a URL is present, the zip goes to the system temp
                // folder as PaletteName.zip and is extracted into the shared submodelparts folder.
                if (!string.IsNullOrEmpty(contestInfo.PalettePartsDataZipURL))
                {
                    var tempDir = Path.GetTempPath();
                    var zipFilePath = Path.Combine(tempDir, contestInfo.PaletteName + ".zip");
                    try
                    {
                        var isDownloadFileSuccessful =
                            await _networkFileService.DownloadFileASync(contestInfo.PalettePartsDataZipURL, zipFilePath,
                                cancellationToken);
                        if (!isDownloadFileSuccessful)
                        {
                            failedContestInfoList.Add(contestInfo);
                            Debug.LogError("Failed to download contest parts data " + contestInfo.PaletteName +
                                           " from the server.");
                            // The finally block still runs on this continue, so the temp zip is
                            // removed even when a download reports failure.
                            continue;
                        }

                        var targetDirectory = LocalContestPartsDataFolderPath;
                        await _fileSystemService.UnzipFileAsync(zipFilePath, targetDirectory);
                    }
                    catch (OperationCanceledException)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        failedContestInfoList.Add(contestInfo);
                        Debug.LogError("Failed to download or extract contest parts data " + contestInfo.PaletteName +
                                       " from the server.");
                        Debug.LogException(ex);
                    }
                    finally
                    {
                        if (File.Exists(zipFilePath))
                        {
                            File.Delete(zipFilePath);
                        }
                    }
                }
            }

            return failedContestInfoList;
        }

        /// <summary>
        /// Serializes the list through JToken, giving indented JSON. A write failure is only
        /// logged, so the next run finds the old or missing record and downloads these contests
        /// again.
        /// </summary>
        private void UpdateLocalContestInfo(List<ContestInfo> newContestInfoListFromServer)
        {
            JToken token = JToken.FromObject(newContestInfoListFromServer);
            try
            {
                File.WriteAllText(LocalContestInfoFilePath, token.ToString());
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        #region Get Contest Info

        private async UniTask<List<ContestInfo>> GetContestInfoListFromServerAsync()
        {
            // Uses a 3-second timeout and CancellationToken.None, so this request cannot be
            // cancelled; the caller checks its token only after the request returns.
            var str = await _networkFileService.GetStringFromURLAsync(ServerURL, CancellationToken.None, 3);
            var contestInfoArray = JsonConvert.DeserializeObject<ContestInfo[]>(str);
            // A body of "null" deserializes to null; throwing here sends it to the caller's catch,
            // which skips the update.
            if (contestInfoArray == null)
            {
                throw new Exception("Failed to parse ContestInfo: " + str);
            }

            return contestInfoArray.ToList();
        }

        private List<ContestInfo> GetContestInfoListFromLocal()
        {
            if (!File.Exists(LocalContestInfoFilePath))
            {
                return new List<ContestInfo>();
            }

            var str = File.ReadAllText(LocalContestInfoFilePath);

            return GetContestInfoList(str);
        }

        /// <summary>
        /// Any parse failure is logged and gives an empty list. This includes a "null" body, where
        /// AddRange throws. An empty list makes every active server contest count as new.
        /// </summary>
        private List<ContestInfo> GetContestInfoList(string jsonStr)
        {
            var res = new List<ContestInfo>();

            try
            {
                var contestInfoArray = JsonConvert.DeserializeObject<ContestInfo[]>(jsonStr);
                res.AddRange(contestInfoArray);
            }
            catch
            {
                Debug.LogException(new Exception("Failed to parse ContestInfo: " + jsonStr));
            }

            return res;
        }

        #endregion
    }
}
