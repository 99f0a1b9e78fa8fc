using Cysharp.Threading.Tasks;
using Script.PriviNex.Analytics;
using Studio.DataModel.BackendData;

namespace Script.Services.WantedLists
{
    /// <summary>
    /// Uploads a wanted list after signing in, and opens the page that completes it.
    /// </summary>
    public interface IWantedListUploadService
    {
        UniTask UploadInteractivelyAsync(WantedList wantedList, AddToWantedListMode mode);
    }
}
