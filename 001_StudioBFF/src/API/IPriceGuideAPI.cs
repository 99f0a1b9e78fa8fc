using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.BFF.Model;
using Studio.Common.Client;

namespace Studio.BFF.API
{
    /// <summary>
    /// The backend's price guide, many items and colours a call.
    /// </summary>
    public interface IPriceGuideAPI
    {
        UniTask<APIResponse<PriceGuideBatchResponseDTO>> PostBatchPriceGuideQueryAsync(PriceGuideBatchQueryDTO query, CancellationToken cancellationToken = default);
    }
}
