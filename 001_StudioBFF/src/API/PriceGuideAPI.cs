/*
 * Posts one batch price guide query as JSON with the access token through BFFApiClient.SendAsync.
 */
using System.Net.Http;
using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.BFF.Model;
using Studio.Common.Client;

namespace Studio.BFF.API
{
    /// <summary>
    /// IPriceGuideAPI over the backend's price guide route, sent with the access token.
    /// </summary>
    public class PriceGuideAPI : BFFApiClient, IPriceGuideAPI
    {
        public PriceGuideAPI(StudioBFFAPIConfigurationWithToken configuration) : base(configuration)
        {
        }

        public UniTask<APIResponse<PriceGuideBatchResponseDTO>> PostBatchPriceGuideQueryAsync(PriceGuideBatchQueryDTO query, CancellationToken cancellationToken = default)
        {
            // All items go in one request, with the DTO as the whole body; the reply is returned
            // whatever its status.
            return SendAsync<PriceGuideBatchResponseDTO>(HttpMethod.Post, "priceguide/batch", query, true, cancellationToken);
        }
    }
}
