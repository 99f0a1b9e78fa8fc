using System.Collections.Generic;
using Cysharp.Threading.Tasks;

namespace Studio.Application.Services.DataManagement
{
    /// <summary>
    /// New-parts updates: lists, downloads and indexes the update zips of the update server.
    /// </summary>
    public interface IPartsUpdateService
    {
        int LocalDBVersion { get; }

        bool IsNeedToShowNewPartsNotification { get; }

        UniTask<List<PartsUpdateInfo>> PrepareDownloadNewUpdatesAsync();

        UniTask<bool> DownloadNewUpdatesAsync(List<PartsUpdateInfo> updateList);

        void RemoveAllCachedUpdates();

        UniTask RebuildIndexAsync();

        List<string> GetOutdatedLocalUpdates();
    }
}
