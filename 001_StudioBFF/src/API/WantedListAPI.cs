/*
 * Uploads one wanted list by posting its request DTO as the JSON body with the access token
 * through BFFApiClient.SendAsync.
 */
using System.Net.Http;
using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.BFF.Model;
using Studio.Common.Client;

namespace Studio.BFF.API
{
    /// <summary>
    /// IWantedListAPI over the backend's wanted-list route, sent with the access token.
    /// </summary>
    public class WantedListAPI : BFFApiClient, IWantedListAPI
    {
        public WantedListAPI(StudioBFFAPIConfigurationWithToken configuration) : base(configuration)
        {
        }

        public UniTask<APIResponse<UploadWantedListResponseDTO>> PostWantedListUploadAsync(UploadWantedListRequestDTO request, CancellationToken cancellationToken = default)
        {
            // The reply is returned as SendAsync builds it, with no status check here.
            return SendAsync<UploadWantedListResponseDTO>(HttpMethod.Post, "wanted-lists", request, true, cancellationToken);
        }
    }
}
