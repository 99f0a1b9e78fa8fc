using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.BFF.Model;
using Studio.Common.Client;

namespace Studio.BFF.API
{
    /// <summary>
    /// Uploads to the signed-in user's gallery: a storage upload form, then the stored file
    /// registered as a model.
    /// </summary>
    public interface IGalleryModelAPI
    {
        UniTask<APIResponse<UploadModelURLResponseDTO>> GetUploadModelURLResponseAsync(CancellationToken cancellationToken = default);

        UniTask<APIResponse<UploadModelResponseDTO>> PostUploadModelAsync(string fileKey, string modelName, CancellationToken cancellationToken = default);
    }
}
