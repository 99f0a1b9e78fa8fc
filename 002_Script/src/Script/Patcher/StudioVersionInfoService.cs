/*
 * Works out version numbers on construction and on each ReloadVersionInfo. The client version is
 * the player's Application.version. The parts database version is the integer in version.txt under
 * the LDraw home directory, raised to the largest numeric name among the downloaded update
 * folders.
 */
using System.IO;
using Script.Supports;
using Studio.Application.Services;
using UnityEngine;
using StudioPath = Script.Supports.StudioPath;

namespace Script.Patcher
{
    /// <summary>
    /// The client version is the player's version; the part database version is the LDraw library's
    /// version.txt, raised by the newest downloaded parts update (update folders are named by version).
    /// </summary>
    public class StudioVersionInfoService : IStudioVersionInfoService
    {
        private readonly IFileSystemService _fileSystemService;
        private readonly INewPartsUpdatePathList _newPartsUpdatePathList;
        private readonly string _lDrawHomeDirectory;

        public StudioVersionInfoService(IFileSystemService fileSystemService, INewPartsUpdatePathList newPartsUpdatePathList,
            StudioPath.LDrawHomeDirectory lDrawHomeDirectory)
        {
            _fileSystemService = fileSystemService;
            _newPartsUpdatePathList = newPartsUpdatePathList;
            _lDrawHomeDirectory = lDrawHomeDirectory.Path;
            ReloadVersionInfo();
        }

        public VersionInfoForClient ClientVersionInfo { get; private set; }

        public int PartsDBVersion { get; private set; }

        public void ReloadVersionInfo()
        {
            ClientVersionInfo = new VersionInfoForClient { version = Application.version };

            var versionFile = Path.Combine(_lDrawHomeDirectory, "version.txt");
            // A missing file or text that is not an integer gives 0, so any numbered update folder
            // wins.
            PartsDBVersion = _fileSystemService.FileExists(versionFile) && int.TryParse(_fileSystemService.ReadAllText(versionFile).Trim(), out var local)
                ? local
                : 0;
            if (_newPartsUpdatePathList.HasUpdatesDirectory)
            {
                foreach (var folder in _newPartsUpdatePathList.GetSortedNewPartsSubFolders())
                {
                    // Trailing slashes are trimmed so the last segment is the folder name; for
                    // example, "updates/12/" gives 12. Folders with non-numeric names are ignored.
                    // The largest number wins regardless of the list's order.
                    if (int.TryParse(Path.GetFileName(folder.TrimEnd('/', '\\')), out var update) && update > PartsDBVersion)
                    {
                        PartsDBVersion = update;
                    }
                }
            }
        }
    }
}
