/*
 * Keeps a local replace-info data set in step with a server copy, using a single integer version
 * file on each side. CheckNewUpdateAsync compares the two versions. DownloadAndApplyNewUpdateAsync
 * fetches data.zip, extracts it into the replace-info folder, and only then downloads the server's
 * version file. The local version therefore advances only after the data has been applied.
 */
using System.IO;
using System.Threading;
using Cysharp.Threading.Tasks;
using StudioPath = Script.Supports.StudioPath;
using Studio.Application.Services.DataManagement;
using UnityEngine;

namespace Studio.Application.Services.DataManagement
{
    public class ReplaceInfoUpdateService : IReplaceInfoUpdateService
    {
        private const string _versionFilename = "version.txt";
        private const string _dataFilename = "data.zip";

        private readonly INetworkFileService _networkFileService;
        private readonly IFileSystemService _fileSystemService;
        private readonly StudioPathInfoManager _studioPathInfoManager;
        private readonly string _appDirectory;

        public ReplaceInfoUpdateService(INetworkFileService networkFileService, IFileSystemService fileSystemService, 
            StudioPathInfoManager studioPathInfoManager, StudioPath.AppDirectory appDirectory)
        {
            _networkFileService = networkFileService;
            _fileSystemService = fileSystemService;
            _studioPathInfoManager = studioPathInfoManager;
            _appDirectory = appDirectory.Path;
        }

        /// <summary>
        /// Keeps the test-server text up to its last slash and appends ReplaceInfo/, reading the
        /// file twice. Otherwise the built-in default is used.
        /// </summary>
        private string ServerURL => _fileSystemService.FileExists(_appDirectory + "/TestServer2.txt")
            ? _fileSystemService.ReadAllText(_appDirectory + "/TestServer2.txt")
                .Substring(0, _fileSystemService.ReadAllText(_appDirectory + "/TestServer2.txt").LastIndexOf('/') + 1) +
              "ReplaceInfo/"
            : "https://updates.example/ReplaceData/";

        /// <summary>
        /// Returns the first line that is not a "//" comment and parses as an integer, or -1 on
        /// fetch failure, empty text or no such line. int.TryParse ignores surrounding whitespace,
        /// so a trailing '\r' left by splitting on '\n' still parses.
        /// </summary>
        private async UniTask<int> GetVersionFromServerAsync()
        {
            var versionFile = ServerURL + _versionFilename;
            string versionStr;
            try
            {
                versionStr = await _networkFileService.GetStringFromURLAsync(versionFile, CancellationToken.None, 3);
            }
            catch (System.Exception exception)
            {
                Debug.LogError("Failed to download ReplaceInfo Version from the server.");
                Debug.LogException(exception);
                return -1;
            }

            if (string.IsNullOrEmpty(versionStr))
            {
                return -1;
            }

            var lines = versionStr.Split('\n');
            foreach (var line in lines)
            {
                if (line.StartsWith("//"))
                {
                    continue;
                }

                if (int.TryParse(line, out int version))
                {
                    return version;
                }
            }

            return -1;
        }

        private int GetVersionFromLocal()
        {
            // The path is built by concatenation, so StudioReplaceInfoDirectory is expected to end
            // with a separator.
            var versionFile = _studioPathInfoManager.StudioReplaceInfoDirectory + _versionFilename;
            if (!_fileSystemService.FileExists(versionFile))
            {
                return -1;
            }

            var lines = _fileSystemService.ReadAllLines(versionFile);
            foreach (var line in lines)
            {
                if (line.StartsWith("//"))
                {
                    continue;
                }

                if (int.TryParse(line, out int version))
                {
                    return version;
                }
            }

            return -1;
        }

        private static bool IsInsideDirectory(string baseDirectory, string path)
        {
            var basePath = Path.GetFullPath(string.IsNullOrEmpty(baseDirectory) ? "." : baseDirectory);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()) &&
                !basePath.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }

            return Path.GetFullPath(path).StartsWith(basePath, System.StringComparison.Ordinal);
        }

        public async UniTask<bool> CheckNewUpdateAsync()
        {
            int versionLocal = GetVersionFromLocal();
            int versionServer = await GetVersionFromServerAsync();
            // A local version of -1 (no file) means any server version of 0 or more counts as new.
            // A server version of -1 (unavailable) is never an update.
            return versionServer >= 0 && versionServer > versionLocal;
        }

        /// <summary>
        /// Returns false if either download fails. If the data applied but the version file did not
        /// arrive, the next check still reports the update.
        /// </summary>
        public async UniTask<bool> DownloadAndApplyNewUpdateAsync(CancellationToken cancellationToken)
        {
            var updatesPath = _studioPathInfoManager.StudioReplaceInfoDirectory;
            _fileSystemService.CreateDirectory(updatesPath);

            var filepath = Path.Combine(_studioPathInfoManager.StudioReplaceInfoDirectory, _dataFilename);
            if (!await _networkFileService.DownloadFileASync(ServerURL + _dataFilename, filepath, cancellationToken))
            {
                return false;
            }

            var zipFile = new Ionic.Zip.ZipFile(filepath);
            // Each entry is handled in its own try, so a rejected or failing entry is logged and
            // the rest still extract.
            foreach (var e in zipFile)
            {
                try
                {
                    var unzippedFolder = updatesPath + e.FileName;
                    // Rejects entries whose names would resolve outside the replace-info folder,
                    // using the same separator-terminated ordinal prefix check as
                    // IsInsideDirectory above.
                    if (!IsInsideDirectory(updatesPath, unzippedFolder))
                    {
                        throw new IOException("Zip entry path is outside the target directory: " + e.FileName);
                    }

                    var parentFolder = Path.GetDirectoryName(unzippedFolder);
                    _fileSystemService.CreateDirectory(parentFolder);

                    if (e.IsDirectory)
                    {
                        continue;
                    }

                    if (_fileSystemService.FileExists(unzippedFolder))
                    {
                        _fileSystemService.DeleteFile(unzippedFolder);
                    }

                    await using var fileStream = _fileSystemService.CreateFile(unzippedFolder);
                    e.Extract(fileStream);
                }
                catch (System.Exception ex)
                {
                    Debug.LogException(ex);
                }
            }
            // The zip is disposed before deletion so its file handle is released first.
            zipFile.Dispose();
            File.Delete(filepath);
            // The version file is written last, with a 10-second timeout, so a later check only
            // sees the new version once extraction has run.
            if (!await _networkFileService.DownloadFileASync(ServerURL + _versionFilename, Path.Combine(updatesPath, _versionFilename), cancellationToken, 10))
            {
                return false;
            }
            return true;
        }
    }
}
