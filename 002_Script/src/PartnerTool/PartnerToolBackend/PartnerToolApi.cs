/*
 * Talks to the partner tool backend, using the endpoint and API key copied from the config at
 * construction. Every call sends the key as an x-api-key header. DownloadFileAsync streams a file
 * to disk through WebRequest and reports a bad status as false. GetBrickDatabaseFileLinkAsync goes
 * through the injected request client and deserializes the JSON body into a
 * PartnerFileDownloadLink, throwing HttpRequestException on any status other than OK.
 */
using System;
using System.IO;
using System.Net.Http;
using PriviNex.Studio.PriviNexAPI;
using PriviNex.Studio.PriviNexAPI.ExtensionMethod;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using PartnerTool.PartnerToolBackend.Models;
using Studio.PriviNexAPI;
using Studio.Application.Services;
using Studio.Common.Client;

namespace PartnerTool.PartnerToolBackend
{
    public class PartnerToolApi : IPartnerToolApi
    {
        private readonly IFileSystemService _fileSystem;
        private readonly IRequestClient _requestClient;

        private readonly string _apiKey;
        private readonly string _endpoint;

        public PartnerToolApi(IFileSystemService fileSystem, IRequestClient requestClient, IPartnerToolConfig config)
        {
            _fileSystem = fileSystem;
            _requestClient = requestClient;
            _apiKey = config.ApiKey;
            _endpoint = config.Endpoint;
        }

        public async UniTask<bool> DownloadFileAsync(string url, string destinationPath, IProgress<float> progress = null)
        {
            using var request = WebRequest.GetRequest(url);
            try
            {
                request.Headers.Add("x-api-key", _apiKey);
                // A non-success status comes back as false from HadSuccessCode. Only exceptions
                // raised while sending are wrapped below, with the original kept as the inner
                // exception.
                var response = await request.SendRequestForFileAsync(destinationPath, progress);

                return response.HadSuccessCode;
            }
            catch (Exception e)
            {
                throw new Exception("Something went wrong while downloading the file.", e);
            }
        }

        public async UniTask<PartnerFileDownloadLink> GetBrickDatabaseFileLinkAsync()
        {
            var url = Path.Combine(_endpoint, "OfficialBricks");
            return await SimpleGetJsonResponse<PartnerFileDownloadLink>(url);
        }

        private async UniTask<IRequestResult> SendRequestWithApiKey(HttpMethod httpMethod, string url)
        {
            var request = _requestClient.CreateRequest(httpMethod, url);
            request.AddHeader("x-api-key", _apiKey);

            return await request.SendAsync();

        }

        private async UniTask<T> SimpleGetJsonResponse<T>(string url)
        {
            var response = await SendRequestWithApiKey(HttpMethod.Get, url);
            // Only 200 counts as success here, so other 2xx codes such as 204 also throw.
            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                throw new HttpRequestException($"Failed to fetch data from {url}: {response.StatusCode}");
            }

            // The body is read as a string and handed whole to Newtonsoft.Json. Properties missing
            // from the JSON stay at their defaults, for example a null UtcExpiration.
            return JsonConvert.DeserializeObject<T>(await response.ReadContentAsStringAsync());
        }
    }
}
