/*
 * Fetches the analytics configuration for one app build and OS with a single authorized GET
 * through BFFApiClient.SendAsync.
 */
using System;
using System.Net.Http;
using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.BFF.Model;
using Studio.Common.Client;

namespace Studio.BFF.API
{
    /// <summary>
    /// IAnalyticsAPI over the backend's analytics route, sent with the access token.
    /// </summary>
    public class AnalyticsAPI : BFFApiClient, IAnalyticsAPI
    {
        public AnalyticsAPI(StudioBFFAPIConfigurationWithToken configuration) : base(configuration)
        {
        }

        public UniTask<APIResponse<AnalyticsConfigurationDTO>> GetAnalyticsConfigurationAsync(AppTypeDTO appType, string appVersion, OSTypeDTO osType,
            string osVersion, CancellationToken cancellationToken = default)
        {
            // Enums enter the query as their ToString member names. The versions are escaped, so
            // "1.2 beta" becomes "1.2%20beta", and a null version throws ArgumentNullException
            // before any request is made.
            return SendAsync<AnalyticsConfigurationDTO>(HttpMethod.Get, "analytics/configuration?appType=" + appType + "&appVersion=" + Uri.EscapeDataString(appVersion)
                + "&osType=" + osType + "&osVersion=" + Uri.EscapeDataString(osVersion), null, true, cancellationToken);
        }
    }
}
