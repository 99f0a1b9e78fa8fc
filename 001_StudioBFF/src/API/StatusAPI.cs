/*
 * Reads the backend's own status and the status of third-party services, each with an authorized
 * GET through BFFApiClient.SendAsync that sends no body.
 */
using System.Net.Http;
using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.BFF.Model;
using Studio.Common.Client;

namespace Studio.BFF.API
{
    /// <summary>
    /// IStatusAPI over the backend's status routes, sent with the access token.
    /// </summary>
    public class StatusAPI : BFFApiClient, IStatusAPI
    {
        public StatusAPI(StudioBFFAPIConfigurationWithToken configuration) : base(configuration)
        {
        }

        /// <summary>
        /// The reply is parsed only on a 2xx status; otherwise the caller gets the status and the
        /// raw text.
        /// </summary>
        public UniTask<APIResponse<APIStatusResponseDTO>> GetAPIStatusAsync(CancellationToken cancellationToken = default)
        {
            // Because it is authorized, even this check awaits PrepareAuthorizationAsync before
            // sending.
            return SendAsync<APIStatusResponseDTO>(HttpMethod.Get, "status", null, true, cancellationToken);
        }

        public UniTask<APIResponse<ThirdPartyServicesStatusDTO>> GetThirdPartyServicesStatusAsync(CancellationToken cancellationToken = default)
        {
            return SendAsync<ThirdPartyServicesStatusDTO>(HttpMethod.Get, "status/third-party-services", null, true, cancellationToken);
        }
    }
}
