using System.Threading;
using System.Threading.Tasks;
using Studio.DataModel.Version;

namespace Script.Patcher
{
    /// <summary>
    /// INetworkRepo allows access to download files from servers.
    /// </summary>
    public interface INetworkRepository
    {
        /// <summary>
        /// Gets the string from server. 
        /// </summary>
        /// <param name="fileName">The file to download.</param>
        /// <returns>The content of file.</returns>
        string GetStringFromServer(string fileName);

        /// <summary>
        /// Gets the string from server asynchronously, which should use a different wayt to replace of WebClient.
        /// </summary>
        /// <param name="fileName">The file to download.</param>
        /// <param name="cancellationToken">The token used to cancel operation.</param>
        /// <param name="timeoutInSeconds">The timeoutInSeconds seconds.</param>
        /// <returns>The server content.</returns>
        Task<string> GetStringFromServerAsync(string fileName, CancellationToken cancellationToken, int timeoutInSeconds = 3);

        /// <summary>
        /// Gets the string from server asynchronously, which should use a different wayt to replace of WebClient.
        /// </summary>
        /// <param name="urlAddr">The url to address.</param>
        /// <param name="cancellationToken">The token used to cancel operation.</param>
        /// <param name="timeoutInSeconds">The timeoutInSeconds seconds.</param>
        /// <returns>The server content.</returns>
        Task<string> GetStringFromURLAsync(string urlAddr, CancellationToken cancellationToken, int timeoutInSeconds = 3);

        /// <summary>
        /// Downloads the file.
        /// </summary>
        /// <param name="url">The URL.</param>
        /// <param name="filepath">The save path.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <param name="timeoutInSeconds">The timeoutInSeconds seconds.</param>
        Task<bool> DownloadFileASync(string url, string filepath, CancellationToken cancellationToken, int timeoutInSeconds = 3600);

        /// <summary>
        /// Reads the latest server version information.
        /// </summary>
        Task<VersionInfoForServer> ReadVersionInfoAsync();
    }
}
