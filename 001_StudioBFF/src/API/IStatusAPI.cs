using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.BFF.Model;
using Studio.Common.Client;

namespace Studio.BFF.API
{
    /// <summary>
    /// The backend's status: of this program version, and of the outside services it reaches.
    /// </summary>
    public interface IStatusAPI
    {
        UniTask<APIResponse<APIStatusResponseDTO>> GetAPIStatusAsync(CancellationToken cancellationToken = default);

        UniTask<APIResponse<ThirdPartyServicesStatusDTO>> GetThirdPartyServicesStatusAsync(CancellationToken cancellationToken = default);
    }
}
