/*
 * Drives one recent-file tile. The constructor hooks the tile's image button so a press opens the
 * file, and UpdateFileInfoAsync later reads the file and writes its part count and any thumbnail
 * into the view's data. Reading branches on whether the path is a zip archive: an archive yields
 * its thumbnail entry plus the part count from the file-info service, while a plain text file has
 * its lines counted. Dispose unhooks the button handler and must be called when the tile is
 * dropped.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Cysharp.Threading.Tasks;
using Ionic.Zip;
using Script.Services;
using Script.UI_Script.Toolkit.Views;
using UnityEngine;

namespace Script.UI_Script.Toolkit.Controllers.HomeScreen
{
    /// <summary>
    /// A recent file's tile: its part count (for a Studio file the one its .info holds, else the part
    /// lines of its LDraw text) and, for a Studio file, the thumbnail it holds; a click opens the file.
    /// </summary>
    public class RecentFileItemController : IRecentFileItemController
    {
        private const string k_ThumbnailEntryName = "thumbnail.png";

        private readonly IRecentFileItemViewComponent _viewComponent;
        private readonly IFileOpener _fileOpener;
        private readonly IStudioFileInfoService _studioFileInfoService;
        private readonly string _filePath;

        public RecentFileItemController(IRecentFileItemViewComponent viewComponent, IRecentFileItemController.InitializationData data, IFileOpener fileOpener, IStudioFileInfoService studioFileInfoService)
        {
            _viewComponent = viewComponent;
            _fileOpener = fileOpener;
            _studioFileInfoService = studioFileInfoService;
            _filePath = data.FilePath;
            _viewComponent.ImageButtonPressed += HandleImageButtonPressed;
        }

        public async UniTask UpdateFileInfoAsync(CancellationToken cancellationToken)
        {
            // Yields to the player loop first, so the synchronous file reads below start only
            // after the caller has regained control.
            await UniTask.Yield();
            var (partCount, thumbnailBytes) = await ReadFileInfoAsync();
            // Cancellation is checked only after the read completes, so a cancelled tile still
            // reads the file but leaves its view untouched.
            cancellationToken.ThrowIfCancellationRequested();

            // The view data is a struct, so it is copied, changed and assigned back as a whole;
            // changing the copy alone would not reach the view.
            var data = _viewComponent.Data;
            data.PartCount = partCount;
            if (thumbnailBytes != null)
            {
                // LoadImage replaces the 1x1 size with the decoded image size; if decoding fails,
                // the view's Thumbnail keeps its earlier value.
                var thumbnail = new Texture2D(1, 1);
                if (thumbnail.LoadImage(thumbnailBytes))
                {
                    data.Thumbnail = thumbnail;
                }
            }
            _viewComponent.Data = data;
        }

        private async UniTask<(int, byte[])> ReadFileInfoAsync()
        {
            if (!File.Exists(_filePath))
            {
                // A missing file gives zero parts and no thumbnail.
                return (0, null);
            }

            string text;
            byte[] thumbnail = null;
            if (ZipFile.IsZipFile(_filePath))
            {
                using var zip = ZipFile.Read(_filePath);
                var thumbnailEntry = zip.Entries.FirstOrDefault(e => e.FileName == k_ThumbnailEntryName);
                if (thumbnailEntry != null)
                {
                    using var stream = new MemoryStream();
                    thumbnailEntry.Extract(stream);
                    thumbnail = stream.ToArray();
                }
                // For an archive, the part count comes from the file-info service and not from its
                // contents, and the method returns here without reaching the text count below.
                return ((await _studioFileInfoService.LoadFileInfo(_filePath)).PartCount, thumbnail);
            }
            else
            {
                text = File.ReadAllText(_filePath);
            }

            // Counts lines whose trimmed start is "1 " and whose trimmed end is not ".ldr" in any
            // case. For example, "1 4 0 0 0 1 0 0 0 1 0 0 0 1 3001.dat" counts, "1 4 ... sub.LDR"
            // does not, and "0 comment" does not, so a text holding those three lines gives 1.
            var partCount = text.Split('\n').Count(line => line.TrimStart().StartsWith("1 ") &&
                !line.TrimEnd().EndsWith(".ldr", StringComparison.OrdinalIgnoreCase));
            return (partCount, thumbnail);
        }

        private void HandleImageButtonPressed()
        {
            _fileOpener.OpenFile(_filePath);
        }

        public void Dispose()
        {
            _viewComponent.ImageButtonPressed -= HandleImageButtonPressed;
        }
    }
}
