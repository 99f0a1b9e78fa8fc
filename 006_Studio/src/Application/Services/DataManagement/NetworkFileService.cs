/*
 * Wraps an injected request client to fetch text and files over HTTP for the other data-management
 * services. Requests go either to a full URL or to a base server URL plus a file name. The base
 * URL comes from TestServer2.txt in the app folder when that file exists, otherwise from a
 * built-in default. Failures surface in different ways depending on the method: the async text
 * fetch throws typed exceptions, the file download returns false only on HTTP request errors, and
 * the sync text fetch returns null. The last constructed instance is also exposed through the
 * static Instance field.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using static UnityEngine.Networking.UnityWebRequest;
using Studio.Application.Exceptions;
using Studio.Application.Services.DataManagement;
using Studio.DataModel.Version;
using Studio.Common.Client;
using StudioPath = Script.Supports.StudioPath;

namespace Studio.Application.Services.DataManagement
{
    public class NetworkFileService : INetworkFileService
    {
        private const string k_RelayServiceInfoFilePath = "/RelayServiceInfo.txt";
        /// <summary>
        /// The leading slash is needed because the path is appended directly to ServerURL.
        /// </summary>
        private const string k_VersionInfoFilePath = "/version_Patch_OpenBeta.txt";
        private const string k_NoSuchHostIsKnownErrorMessage = "No such host is known";

        private readonly string _appFolderPath;
        private readonly IRequestClient _requestClient;
        private readonly IFileSystemService _fileSystemService;

        /// <summary>
        /// The constructor overwrites this field, so it always refers to the most recently
        /// constructed service.
        /// </summary>
        public static NetworkFileService Instance;

        public NetworkFileService(StudioPath.AppDirectory appDirectoryPath,
            IRequestClient requestClient, IFileSystemService fileSystemService)
        {
            _appFolderPath = appDirectoryPath.Path;
            _requestClient = requestClient;
            _fileSystemService = fileSystemService;
            Instance = this;
        }

        /// <summary>
        /// The file is read again on every access, so edits to the test-server file take effect
        /// without a restart. Its whole content, including any trailing newline, becomes the base
        /// URL.
        /// </summary>
        private string ServerURL => _fileSystemService.FileExists(_appFolderPath + "/TestServer2.txt")
            ? _fileSystemService.ReadAllText(_appFolderPath + "/TestServer2.txt")
            : "https://updates.example/Studio2.0";

        /// <summary>
        /// Streams the response body into the file. Only HttpRequestException is turned into false;
        /// cancellation and file-system errors propagate to the caller.
        /// </summary>
        public async Task<bool> DownloadFileASync(string url, string filepath, CancellationToken cancellationToken,
            int timeoutInSeconds = 3600)
        {
            try
            {
                using var request = _requestClient.CreateRequest(HttpMethod.Get, url);
                request.Timeout = timeoutInSeconds;
                using var response = await request.SendAsync(cancellationToken);
                response.EnsureSuccessStatusCode();
                await using var fileStream = _fileSystemService.CreateFile(filepath);
                await using var responseStream = await response.ReadContentAsStreamAsync(cancellationToken);
                await responseStream.CopyToAsync(fileStream, cancellationToken);
                return true;
            }
            catch (HttpRequestException e)
            {
                Debug.LogError(e);
                return false;
            }
        }

        public string GetStringFromServer(string fileName)
        {
            return GetStringFromURL(ServerURL + fileName);
        }

        public Task<string> GetStringFromServerAsync(string fileName, CancellationToken cancellationToken,
            int timeoutInSeconds = 5)
        {
            return GetStringFromURLAsync(ServerURL + fileName, cancellationToken, timeoutInSeconds);
        }

        public async Task<string> GetStringFromURLAsync(string url, CancellationToken cancellationToken,
            int timeoutInSeconds = 5)
        {
            using var request = _requestClient.CreateRequest(HttpMethod.Get, url);
            try
            {
                request.Timeout = timeoutInSeconds;
                var result = await request.SendAsync(cancellationToken);

                // A token cancelled while the request was in flight is turned into a cancellation
                // here, even if the response already arrived.
                if (cancellationToken.IsCancellationRequested)
                {
                    throw new TaskCanceledException();
                }

                result.EnsureSuccessStatusCode();

                return await result.ReadContentAsStringAsync(cancellationToken);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // The match is on the exact message text, so a "No such host is known" failure
                // becomes FailToResolveURLException. Every other non-cancellation error is wrapped
                // in DownloadFailureException with the URL.
                if (ex.Message == k_NoSuchHostIsKnownErrorMessage)
                {
                    throw new FailToResolveURLException(url);
                }
                else
                {
                    throw new DownloadFailureException(ex.Message, url);
                }
            }
        }

        /// <summary>
        /// Blocking variant in which any failure, including a non-success status, returns null
        /// instead of throwing.
        /// </summary>
        public string GetStringFromURL(string urlAddr, int timeoutInSeconds = 5)
        {
            using var request = _requestClient.CreateRequest(HttpMethod.Get, urlAddr);
            request.Timeout = timeoutInSeconds;
            try
            {
                using var result = request.SendSync();
                result.EnsureSuccessStatusCode();
                return result.ReadContentAsStringSync();
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Gets and returns the version information from the server.
        /// If there is any error, returns null.
        /// </summary>
        public async Task<VersionInfoForServer> ReadVersionInfoAsync()
        {
            string versionInfoString;
            try
            {
                versionInfoString =
                    await GetStringFromServerAsync(k_VersionInfoFilePath, CancellationToken.None);
            }
            catch (Exception exception)
            {
                Debug.LogError("Failed to download version info from the server.");
                Debug.LogException(exception);
                return null;
            }

            // GetStringFromServerAsync either throws or returns the body, so null is only
            // reachable if the request client returns it.
            if (versionInfoString == null)
            {
                return null;
            }

            var versionInfo = new VersionInfoForServer();
            bool success = versionInfo.parseString(versionInfoString);
            if (!success)
            {
                return null;
            }

            return versionInfo;
        }
    }
}
