using System;
using System.IO;
using System.Linq;
using System.Threading;
using Cysharp.Threading.Tasks;
using Ionic.Zip;
using Script.UI_Script.Toolkit.Views;
using UnityEngine;

namespace Script.UI_Script.Toolkit.Controllers.HomeScreen
{
    /// <summary>
    /// A recent file's tile: its part count (the part lines of its LDraw text) and, for a Studio
    /// file, the thumbnail it holds; a click opens the file.
    /// </summary>
    public class RecentFileItemController : IRecentFileItemController
    {
        private const string k_ThumbnailEntryName = "thumbnail.png";

        private readonly IRecentFileItemViewComponent _viewComponent;
        private readonly IFileOpener _fileOpener;
        private readonly string _filePath;

        public RecentFileItemController(IRecentFileItemViewComponent viewComponent, IRecentFileItemController.InitializationData data, IFileOpener fileOpener)
        {
            _viewComponent = viewComponent;
            _fileOpener = fileOpener;
            _filePath = data.FilePath;
            _viewComponent.ImageButtonPressed += HandleImageButtonPressed;
        }

        public async UniTask UpdateFileInfoAsync(CancellationToken cancellationToken)
        {
            await UniTask.Yield();
            var (partCount, thumbnailBytes) = ReadFileInfo();
            cancellationToken.ThrowIfCancellationRequested();

            var data = _viewComponent.Data;
            data.PartCount = partCount;
            if (thumbnailBytes != null)
            {
                var thumbnail = new Texture2D(1, 1);
                if (thumbnail.LoadImage(thumbnailBytes))
                {
                    data.Thumbnail = thumbnail;
                }
            }
            _viewComponent.Data = data;
        }

        private (int, byte[]) ReadFileInfo()
        {
            if (!File.Exists(_filePath))
            {
                return (0, null);
            }

            string text;
            byte[] thumbnail = null;
            if (ZipFile.IsZipFile(_filePath))
            {
                using var zip = ZipFile.Read(_filePath);
                var model = zip.Entries.FirstOrDefault(e => e.FileName.EndsWith(".ldr", StringComparison.OrdinalIgnoreCase));
                text = model == null ? "" : new StreamReader(model.OpenReader()).ReadToEnd();
                var thumbnailEntry = zip.Entries.FirstOrDefault(e => e.FileName == k_ThumbnailEntryName);
                if (thumbnailEntry != null)
                {
                    using var stream = new MemoryStream();
                    thumbnailEntry.Extract(stream);
                    thumbnail = stream.ToArray();
                }
            }
            else
            {
                text = File.ReadAllText(_filePath);
            }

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
