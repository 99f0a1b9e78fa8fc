using System;
using System.Net.Http;
using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.BFF.Model;
using Studio.Common.Client;

namespace Studio.BFF.API
{
    /// <summary>
    /// IContentAPI over the backend's content routes, sent with the access token.
    /// </summary>
    public class ContentAPI : BFFApiClient, IContentAPI
    {
        public ContentAPI(StudioBFFAPIConfigurationWithToken configuration) : base(configuration)
        {
        }

        public UniTask<APIResponse<ExternalLinksResponseDTO>> GetExternalLinksAsync(string locale, CancellationToken cancellationToken = default)
        {
            return SendAsync<ExternalLinksResponseDTO>(HttpMethod.Get, "content/external-links?locale=" + Uri.EscapeDataString(locale), null, true, cancellationToken);
        }
    }
}
