using System.Threading;
using Cysharp.Threading.Tasks;

namespace Studio.Application.Services.DataManagement
{
    /// <summary>
    /// Replace-info updates: compares the server's version with the local one and applies its data.
    /// </summary>
    public interface IReplaceInfoUpdateService
    {
        UniTask<bool> CheckNewUpdateAsync();

        UniTask<bool> DownloadAndApplyNewUpdateAsync(CancellationToken cancellationToken);
    }
}
