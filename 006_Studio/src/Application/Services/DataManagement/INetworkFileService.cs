using System.Threading;
using System.Threading.Tasks;
using Studio.DataModel.Version;

namespace Studio.Application.Services.DataManagement
{
    /// <summary>
    /// Reads text and downloads files from the update server or any URL.
    /// </summary>
    public interface INetworkFileService
    {
        Task<bool> DownloadFileASync(string url, string filepath, CancellationToken cancellationToken,
            int timeoutInSeconds = 3600);

        string GetStringFromServer(string fileName);

        Task<string> GetStringFromServerAsync(string fileName, CancellationToken cancellationToken,
            int timeoutInSeconds = 5);

        Task<string> GetStringFromURLAsync(string url, CancellationToken cancellationToken, int timeoutInSeconds = 5);

        string GetStringFromURL(string urlAddr, int timeoutInSeconds = 5);

        Task<VersionInfoForServer> ReadVersionInfoAsync();
    }
}
