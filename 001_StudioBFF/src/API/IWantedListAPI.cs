using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.BFF.Model;
using Studio.Common.Client;

namespace Studio.BFF.API
{
    /// <summary>
    /// Uploads wanted lists for the signed-in user.
    /// </summary>
    public interface IWantedListAPI
    {
        UniTask<APIResponse<UploadWantedListResponseDTO>> PostWantedListUploadAsync(UploadWantedListRequestDTO request, CancellationToken cancellationToken = default);
    }
}
