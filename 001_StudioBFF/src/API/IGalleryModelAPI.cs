/*
 * Contract for the gallery calls that GalleryModelAPI implements. Each method returns the
 * APIResponse that BFFApiClient.SendAsync builds and takes an optional cancellation token.
 */
using System.Collections.Generic;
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

        /// <summary>
        /// The second step of an upload, called after GetUploadModelURLResponseAsync.
        /// </summary>
        UniTask<APIResponse<UploadModelResponseDTO>> PostUploadModelAsync(string fileKey, string modelName, CancellationToken cancellationToken = default);

        /// <summary>
        /// page and pageSize are sent as numbers. In GalleryModelAPI a null category or textFilter
        /// becomes an empty value, and the other strings are sent as given.
        /// </summary>
        UniTask<APIResponse<GalleryModelListResponseDTO>> GetGalleryModelsAsync(int page, int pageSize, string category, string sortType, string sortOrder,
            string publishDate, string visibility, string textFilter, CancellationToken cancellationToken = default);

        /// <summary>
        /// Takes the same filters as GetGalleryModelsAsync, minus category.
        /// </summary>
        UniTask<APIResponse<GalleryModelListResponseDTO>> GetLikedGalleryModelsAsync(int page, int pageSize, string sortType, string sortOrder,
            string publishDate, string visibility, string textFilter, CancellationToken cancellationToken = default);

        UniTask<APIResponse<GalleryModelListResponseDTO>> GetMyGalleryModelsAsync(int page, int pageSize, string sortType, string sortOrder,
            string publishStatus, CancellationToken cancellationToken = default);

        /// <summary>
        /// Asks for the liked state of many models in one call.
        /// </summary>
        UniTask<APIResponse<GalleryLikedStatusResponseDTO>> PostLikedStatusQueryAsync(List<int> modelIds, CancellationToken cancellationToken = default);

        /// <summary>
        /// liked is sent as is; the reply is a GalleryModelDTO.
        /// </summary>
        UniTask<APIResponse<GalleryModelDTO>> PutLikeAsync(int modelId, bool liked, CancellationToken cancellationToken = default);

        UniTask<APIResponse<GalleryModelDetailsDTO>> GetGalleryModelDetailsAsync(int modelId, CancellationToken cancellationToken = default);

        UniTask<APIResponse<GalleryModelDTO>> PostViewAsync(int modelId, CancellationToken cancellationToken = default);

        UniTask<APIResponse<DownloadURLResponseDTO>> GetDownloadURLAsync(int modelId, CancellationToken cancellationToken = default);

        UniTask<APIResponse<GalleryCategoriesResponseDTO>> GetGalleryCategoriesAsync(CancellationToken cancellationToken = default);
    }
}
