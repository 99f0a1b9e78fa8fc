using System.Net.Http;
using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.BFF.Model;
using Studio.Common.Client;

namespace Studio.BFF.API
{
    /// <summary>
    /// IGalleryModelAPI over the backend's gallery routes, sent with the access token.
    /// </summary>
    public class GalleryModelAPI : BFFApiClient, IGalleryModelAPI
    {
        public GalleryModelAPI(StudioBFFAPIConfigurationWithToken configuration) : base(configuration)
        {
        }

        public UniTask<APIResponse<UploadModelURLResponseDTO>> GetUploadModelURLResponseAsync(CancellationToken cancellationToken = default)
        {
            return SendAsync<UploadModelURLResponseDTO>(HttpMethod.Get, "gallery/upload-url", null, true, cancellationToken);
        }

        public UniTask<APIResponse<UploadModelResponseDTO>> PostUploadModelAsync(string fileKey, string modelName, CancellationToken cancellationToken = default)
        {
            return SendAsync<UploadModelResponseDTO>(HttpMethod.Post, "gallery/models", new { fileKey, modelName }, true, cancellationToken);
        }
    }
}
