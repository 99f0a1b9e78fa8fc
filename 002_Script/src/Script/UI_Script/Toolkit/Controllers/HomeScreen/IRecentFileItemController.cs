/*
 * A disposable controller for a recent-file row that updates its file info asynchronously. Its
 * Zenject factory builds it from a view component, a file path and an IFileOpener.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using Script.UI_Script.Toolkit.Views;
using Zenject;

namespace Script.UI_Script.Toolkit.Controllers.HomeScreen
{
    public interface IRecentFileItemController : IDisposable
    {
        public UniTask UpdateFileInfoAsync(CancellationToken cancellationToken);

        public struct InitializationData
        {
            public string FilePath { get; set; }
        }

        public class Factory : PlaceholderFactory<IRecentFileItemViewComponent, InitializationData, IFileOpener, IRecentFileItemController>
        {
        }
    }
}
