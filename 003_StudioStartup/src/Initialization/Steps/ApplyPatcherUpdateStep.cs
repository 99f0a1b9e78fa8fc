/*
 * Installs a pending patcher update by extracting a zip from a known path over the current
 * directory, then deletes the zip. Before writing anything it checks that every existing target
 * file is writable. A delete.txt entry in the zip lists files to remove before extraction.
 * ExecuteAsync makes up to k_MaxRetries attempts, retrying only when the zip library throws a
 * ZipException, and after the loop brings the app window to the front.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Cysharp.Threading.Tasks;
using Ionic.Zip;
using Studio.Application.Configuration;
using StudioPath = Script.Supports.StudioPath;
using Studio.Application.Services;
using Studio.Application.Utility;
using Studio.DataModel.Info;
using Debug = UnityEngine.Debug;

namespace Studio.Startup.Initialization.Steps
{
    public class ApplyPatcherUpdateStep : IInitializationStep
    {
        /// <summary>
        /// Name of the entry holding the deletion list; it is read separately and never extracted.
        /// </summary>
        public const string DeletionFileName = "delete.txt";
        /// <summary>
        /// An entry whose zip comment equals this value is skipped during extraction.
        /// </summary>
        public const string DeletionCommentString = "Deleted";

        private readonly IFileSystemService _fileSystemService;

        private readonly string _patcherUpdateZipFilePath;
        private readonly string _currentDirectoryPath;
        private readonly string _appDirectoryPath;

        /// <summary>
        /// With 30 attempts and a 100 ms wait after each ZipException, a zip that keeps failing
        /// costs about 3000 ms of waiting before the step gives up.
        /// </summary>
        private const int k_DelayBetweenRetriesMs = 100;
        private const int k_DelayAfterSuccessMs = 1000;
        private const int k_MaxRetries = 30;

        public bool IsCritical => false;

        public bool RequiresInternetConnection => false;

        public OptionalFeature? RequiredFeature => null;

        public InitializationType InitializationType => InitializationType.Initial;

        public ApplyPatcherUpdateStep(IFileSystemService fileSystemService,
            StudioPath.PatcherUpdateZipFile patcherUpdateZipFile, StudioPath.CurrentDirectory currentDirectory, StudioPath.AppDirectory appDirectory)
        {
            _fileSystemService = fileSystemService;

            _patcherUpdateZipFilePath = patcherUpdateZipFile.Path;
            _currentDirectoryPath = currentDirectory.Path;
            _appDirectoryPath = appDirectory.Path;
        }

        public virtual async UniTask ExecuteAsync(System.Threading.CancellationToken cancellationToken, IProgress<BasicProgressData> progress = null)
        {
            Debug.Log ($"ApplyPatcherUpdateIfExist");
            // Any attempt that does not throw a ZipException leaves the loop through a break. This
            // holds whether the zip was absent, applied, or held back for missing write
            // permission.
            for(var i = 0;i<k_MaxRetries;i++)
            {
                try
                {
                    if (_fileSystemService.FileExists(_patcherUpdateZipFilePath))
                    {
                        // await using disposes the stream at scope exit, in addition to the
                        // explicit Dispose further down.
                        await using var stream = _fileSystemService.GetFileStream(_patcherUpdateZipFilePath);
                        using (var zipFile = ZipFile.Read(stream))
                        {
                            // Only files that already exist are checked; new files from the zip
                            // need no permission test. The scan stops at the first file that
                            // fails.
                            var hasWritePermission = true;
                            foreach (var zipEntry in zipFile)
                            {
                                // Paths are built by plain concatenation, so the current directory
                                // path must end with a separator for entries to land inside it.
                                var path = _currentDirectoryPath + zipEntry.FileName;
                                if (_fileSystemService.FileExists(path))
                                {
                                    if (!_fileSystemService.HasWritePermissionOnFile(path))
                                    {
                                        hasWritePermission = false;
                                        Debug.LogException(new System.Exception("Missing expected write permission on file " + zipEntry.FileName));

                                        break;
                                    }
                                }
                            }
                            // If any existing target file lacks write permission, nothing is
                            // deleted or extracted and the zip stays where it is.
                            if (hasWritePermission)
                            {
                                if (zipFile.ContainsEntry(DeletionFileName))
                                {
                                    var zipEntry = zipFile[DeletionFileName];
                                    // Deletions run before extraction, so a file that is both
                                    // listed for deletion and shipped in the zip ends up as the
                                    // shipped copy.
                                    HandleFileDeletionForPatcher(zipEntry);
                                }

                                foreach (var zipEntry in zipFile)
                                {
                                    if (zipEntry.Comment == DeletionCommentString || zipEntry.FileName == DeletionFileName)
                                    {
                                        continue;
                                    }

                                    var filePath = _currentDirectoryPath + zipEntry.FileName;
                                    // Parent directories are created for every entry, including
                                    // directory entries, which are then not extracted themselves.
                                    var path = System.IO.Path.GetDirectoryName(filePath);
                                    _fileSystemService.CreateDirectory(path);

                                    if (!zipEntry.IsDirectory)
                                    {
                                        await using var outStream = _fileSystemService.CreateFile(filePath);
                                        zipEntry.Extract(outStream);
                                    }
                                }

                                // A cancel during this wait throws OperationCanceledException,
                                // which the catch below does not handle. The zip then stays in
                                // place and the window switch is skipped.
                                await UniTask.Delay(k_DelayAfterSuccessMs, DelayType.Realtime, cancellationToken: cancellationToken);
                                // Releasing the source stream here means the zip is no longer held
                                // open when it is deleted on the next line.
                                stream.Dispose();
                                _fileSystemService.DeleteFile(_patcherUpdateZipFilePath);

                                // Runs only after a successful extraction, passing the app
                                // directory to StudioLauncherUtility.
                                StudioLauncherUtility.ChangePermissionOfExecutableOnOSX(_appDirectoryPath);
                                break;
                            }
                        }
                    }
                    break;
                }
                catch (ZipException exception)
                {
                    Debug.LogException(exception);
                    await UniTask.Delay(k_DelayBetweenRetriesMs, DelayType.Realtime,
                        cancellationToken: cancellationToken);
                }
            }

            // Reached after every attempt sequence that does not throw, including when no zip
            // exists.
            ApplicationUtility.SwitchToThisWindow();
        }

        /// <summary>
        /// Reads the deletion entry as UTF-8 text, one relative path per line, and deletes each
        /// listed file that exists under the current directory. Missing files are skipped without
        /// notice.
        /// </summary>
        private void HandleFileDeletionForPatcher(ZipEntry entry)
        {
            using var stream = new MemoryStream();
            entry.Extract(stream);
            var paths = new List<string>();
            // Splitting on both '\n' and '\r' turns "a\r\nb" into "a", "", "b"; the empty item is
            // removed on the next line.
            paths.AddRange(System.Text.Encoding.UTF8.GetString(stream.ToArray())
                .Split(new[] {'\n', '\r'}));
            // Whitespace-only items are dropped, but kept items are not trimmed, so surrounding
            // spaces stay part of the path.
            paths.RemoveAll(s => string.IsNullOrEmpty(s.Trim()));

            foreach (var path in paths)
            {
                string filePath = _currentDirectoryPath + path;
                if (_fileSystemService.FileExists(filePath))
                {
                    _fileSystemService.DeleteFile(filePath);
                }
            }
        }
    }
}
