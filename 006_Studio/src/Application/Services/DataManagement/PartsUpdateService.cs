/*
 * Finds and installs incremental parts-database updates listed in a history file on a server. The
 * local database version is read once, at construction. PrepareDownloadNewUpdatesAsync compares
 * the server history with that version and with a local history file to choose pending updates.
 * DownloadNewUpdatesAsync fetches each update as a numbered zip and extracts it into the updates
 * folder. RebuildIndexAsync rewrites the local history from the server, and
 * GetOutdatedLocalUpdates lists update folders the local version already covers.
 */
using Cysharp.Threading.Tasks;
using Ionic.Zip;
using StudioPath = Script.Supports.StudioPath;
using Script.Patcher;
using Script.Supports;
using Studio.Application.Services.DataManagement;
using Studio.Application.Utility;
using Studio.DataModel.Info;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;

namespace Studio.Application.Services.DataManagement
{
    public class PartsUpdateService : IPartsUpdateService
    {
        /// <summary>
        /// Stays 0 when version.txt is missing or unreadable, so every update with a positive
        /// VersionNo counts as newer.
        /// </summary>
        public int LocalDBVersion { get; private set; }
        /// <summary>
        /// Only ever set to true in the code shown here, by PrepareDownloadNewUpdatesAsync when a
        /// pending update is not Silent.
        /// </summary>
        public bool IsNeedToShowNewPartsNotification { get; private set; }
        public const string TestServerFileName = "TestServer2.txt";
        public const string NewPartsRepositoryFolder = "NewPartsRepository/";
        public const string HistoryFileName = "history.txt";
        public const string DefaultServerURL = "https://updates.example/NewPartsRepository/";

        private readonly string _appDirectory;
        private readonly IFileSystemService _fileSystemService;
        private readonly string _lDrawHomeDirectory;
        private readonly INetworkFileService _networkFileService;
        private readonly string _newPartsDirectory;
        private readonly INewPartsUpdatePathList _newPartsUpdatePathList;
        private readonly string _newPartsUpdatesDirectory;

        public PartsUpdateService(StudioPath.LDrawHomeDirectory lDrawHomeDirectory,
            StudioPath.AppDirectory appDirectory, INewPartsUpdatePathList newPartsUpdatePathList,
            IFileSystemService fileSystemService, StudioPath.NewPartsDirectory newPartsDirectory,
            StudioPath.NewPartsUpdatesDirectory newPartsUpdatesDirectory, INetworkFileService networkFileService)
        {
            _lDrawHomeDirectory = lDrawHomeDirectory.Path;
            _appDirectory = appDirectory.Path;
            _newPartsUpdatePathList = newPartsUpdatePathList;
            _fileSystemService = fileSystemService;
            _newPartsDirectory = newPartsDirectory.Path;
            _newPartsUpdatesDirectory = newPartsUpdatesDirectory.Path;
            _networkFileService = networkFileService;
            LoadLocalVersionInfo();
        }

        /// <summary>
        /// Keeps the test-server text up to and including its last slash and appends
        /// NewPartsRepository/. For example, "a/b/c" becomes "a/b/NewPartsRepository/", and text
        /// with no slash becomes just "NewPartsRepository/". The default is used when the file is
        /// absent or blank.
        /// </summary>
        public string ServerURL
        {
            get
            {
                var serverConfigFilePath = Path.Combine(_appDirectory, TestServerFileName);
                if (!_fileSystemService.FileExists(serverConfigFilePath))
                {
                    return DefaultServerURL;
                }

                var url = _fileSystemService.ReadAllText(serverConfigFilePath);
                if (string.IsNullOrWhiteSpace(url))
                {
                    return DefaultServerURL;
                }

                url = url.Substring(0, url.LastIndexOf('/') + 1) + NewPartsRepositoryFolder;

                return url;
            }
        }

        private void LoadLocalVersionInfo()
        {
            try
            {
                var localDBVersionFilePath = Path.Combine(_lDrawHomeDirectory, "version.txt");
                if (_fileSystemService.FileExists(localDBVersionFilePath))
                {
                    // int.Parse throws on non-numeric text; the catch logs it and leaves the
                    // version at its previous value.
                    LocalDBVersion = int.Parse(_fileSystemService.ReadAllText(localDBVersionFilePath));
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        /// <summary>
        /// Skips lines starting with "//", parses the rest with PartsUpdateInfoUtility.ParseLine,
        /// and drops lines that parse to null.
        /// </summary>
        private List<PartsUpdateInfo> ParseUpdateInfoLines(string[] lines)
        {
            return lines.Where(l => !l.StartsWith("//"))
                .Select(PartsUpdateInfoUtility.ParseLine)
                .Where(u => u != null)
                .ToList();
        }

        /// <summary>
        /// Any fetch failure, or an empty body, gives an empty list, so a network problem reads as
        /// no updates at all.
        /// </summary>
        private async UniTask<List<PartsUpdateInfo>> GetUpdatesHistoryServerAsync()
        {
            var historyFile = ServerURL + HistoryFileName;
            string historyText;
            try
            {
                historyText = await _networkFileService.GetStringFromURLAsync(historyFile, CancellationToken.None, 3);
            }
            catch (Exception ex)
            {
                Debug.LogException(new Exception("Failed to download New Parts Update History from the server. " +
                                                 ex.Message));
                return new List<PartsUpdateInfo>();
            }

            if (string.IsNullOrEmpty(historyText))
            {
                return new List<PartsUpdateInfo>();
            }

            var lines = historyText.Split('\n');
            return ParseUpdateInfoLines(lines);
        }

        private List<PartsUpdateInfo> GetUpdatesHistoryLocal()
        {
            var historyFile = Path.Combine(_newPartsDirectory, HistoryFileName);
            if (!_fileSystemService.FileExists(historyFile))
            {
                return new List<PartsUpdateInfo>();
            }

            var lines = _fileSystemService.ReadAllLines(historyFile);
            return ParseUpdateInfoLines(lines);
        }

        public async UniTask<List<PartsUpdateInfo>> PrepareDownloadNewUpdatesAsync()
        {
            Debug.Log("Prepare Download of New Updates");
            var results = new List<PartsUpdateInfo>();
            var updateHistories = await GetUpdatesHistoryServerAsync();
            var updateHistoriesLocal = GetUpdatesHistoryLocal();
            // Server order is kept. An update is pending only if it is newer than the local
            // database and not already in the local history.
            foreach (var u in updateHistories)
            {
                // ignore old updates
                if (u.VersionNo <= LocalDBVersion)
                {
                    continue;
                }

                // ignore downloaded updates
                if (updateHistoriesLocal.Contains(u))
                {
                    continue;
                }

                if (u.Mode != UpdateModeT.Silent)
                {
                    IsNeedToShowNewPartsNotification = true;
                }

                results.Add(u);
            }

            return results;
        }

        /// <summary>
        /// Installs updates in list order. A failed download returns false at once, leaving earlier
        /// updates already extracted.
        /// </summary>
        public async UniTask<bool> DownloadNewUpdatesAsync(List<PartsUpdateInfo> updateList)
        {
            if (!_fileSystemService.DirectoryExists(_newPartsUpdatesDirectory))
            {
                _fileSystemService.CreateDirectory(_newPartsUpdatesDirectory);
            }

            foreach (var u in updateList)
            {
                // For example, VersionNo 42 is fetched from ServerURL + "Updates/42.zip" and saved
                // as 42.zip in the updates folder.
                var updateFile = string.Format("{0}.zip", u.VersionNo);
                var srcFileURL = ServerURL + "Updates/" + updateFile;
                var destFilePath = Path.Combine(_newPartsUpdatesDirectory, updateFile);
                if (!await _networkFileService.DownloadFileASync(srcFileURL, destFilePath, CancellationToken.None))
                {
                    return false;
                }

                await using (var fileStream = _fileSystemService.GetFileStream(destFilePath))
                using (var zipFile = ZipFile.Read(fileStream))
                {
                    foreach (var zipEntry in zipFile)
                    {
                        // Each entry has its own try, so a bad entry is logged and skipped and the
                        // other entries are still extracted.
                        try
                        {
                            var unzippedFolder = Path.Combine(_newPartsUpdatesDirectory, zipEntry.FileName);
                            // This guard rejects entry names that would resolve outside the
                            // updates folder, for example through ".." segments.
                            if (!IsInsideDirectory(_newPartsUpdatesDirectory, unzippedFolder))
                            {
                                throw new IOException("Zip entry path is outside the target directory: " +
                                                      zipEntry.FileName);
                            }

                            var parentFolder = Path.GetDirectoryName(unzippedFolder);
                            // The parent folder is created even for directory entries, which are
                            // then skipped because they need no file.
                            _fileSystemService.CreateDirectory(parentFolder);

                            if (zipEntry.IsDirectory)
                            {
                                continue;
                            }

                            if (_fileSystemService.FileExists(unzippedFolder))
                            {
                                _fileSystemService.DeleteFile(unzippedFolder);
                            }

                            await using var destFileStream = _fileSystemService.CreateFile(unzippedFolder);
                            zipEntry.Extract(destFileStream);
                            destFileStream.Close();
                        }
                        catch (Exception ex)
                        {
                            Debug.LogException(ex);
                        }
                    }
                }

                // The zip is deleted only after the using blocks close it; the extracted files
                // remain.
                _fileSystemService.DeleteFile(destFilePath);
            }

            return true;
        }

        /// <summary>
        /// A separator is appended so that base "/x/up" does not accept "/x/upper/f"; only paths
        /// under "/x/up/" match. The comparison is ordinal and therefore case-sensitive. An empty
        /// base means the current directory.
        /// </summary>
        private static bool IsInsideDirectory(string baseDirectory, string path)
        {
            var basePath = Path.GetFullPath(string.IsNullOrEmpty(baseDirectory) ? "." : baseDirectory);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()) &&
                !basePath.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }

            return Path.GetFullPath(path).StartsWith(basePath, StringComparison.Ordinal);
        }

        public void RemoveAllCachedUpdates()
        {
            _fileSystemService.DeleteDirectory(_newPartsUpdatesDirectory, true);
        }

        /// <summary>
        /// The old local history is deleted before the server fetch. If the fetch fails, the file
        /// is rewritten empty.
        /// </summary>
        public async UniTask RebuildIndexAsync()
        {
            var historyFile = Path.Combine(_newPartsDirectory, HistoryFileName);
            if (_fileSystemService.FileExists(historyFile))
            {
                _fileSystemService.DeleteFile(historyFile);
            }

            var updatesHistory = await GetUpdatesHistoryServerAsync();
            updatesHistory.RemoveAll(s => s.VersionNo <= LocalDBVersion);

            // Writes one "VersionNo<tab>Mode" line per update newer than the local database.
            _fileSystemService.WriteAllLines(historyFile,
                updatesHistory.Select(i => string.Format("{0}\t{1}", i.VersionNo, i.Mode)));
        }

        /// <summary>
        /// Returns sorted update folders whose integer name is at or below LocalDBVersion. Folders
        /// whose names are not integers are never listed.
        /// </summary>
        public List<string> GetOutdatedLocalUpdates()
        {
            return _newPartsUpdatePathList.GetSortedNewPartsSubFolders()
                .Where(dir =>
                {
                    var versionNo = Path.GetFileName(dir);
                    if (!int.TryParse(versionNo, out var res))
                    {
                        return false;
                    }

                    return !(res > LocalDBVersion);
                })
                .ToList();
        }
    }
}
