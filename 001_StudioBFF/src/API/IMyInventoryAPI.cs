using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.BFF.Model;
using Studio.Common.Client;

namespace Studio.BFF.API
{
    /// <summary>
    /// The signed-in user's own parts.
    /// </summary>
    public interface IMyInventoryAPI
    {
        UniTask<APIResponse<MyPartsResponseDTO>> GetMyPartsAsync(CancellationToken cancellationToken = default);
    }
}
