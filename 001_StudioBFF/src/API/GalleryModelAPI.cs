/*
 * Calls the gallery routes: registering uploads, paging filtered model lists, likes, views,
 * details, download links and categories. Every call is an authorized request through
 * BFFApiClient.SendAsync. An upload takes two calls in order: first
 * GetUploadModelURLResponseAsync, then PostUploadModelAsync with a fileKey and a name. The list
 * queries share the Query helper for paging and sorting, then append their own filters.
 */
using System;
using System.Net.Http;
using System.Collections.Generic;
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
            // The anonymous object serializes as {"fileKey": ..., "modelName": ...}, keeping the
            // property names as written.
            return SendAsync<UploadModelResponseDTO>(HttpMethod.Post, "gallery/models", new { fileKey, modelName }, true, cancellationToken);
        }

        public UniTask<APIResponse<GalleryModelListResponseDTO>> GetGalleryModelsAsync(int page, int pageSize, string category, string sortType,
            string sortOrder, string publishDate, string visibility, string textFilter, CancellationToken cancellationToken = default)
        {
            // Query supplies the leading "?", so the filters here start with "&". category and
            // textFilter are escaped, and a null becomes "". publishDate and visibility are
            // inserted as given, and a null leaves an empty value, e.g.
            // "&publishDate=&visibility=".
            return SendAsync<GalleryModelListResponseDTO>(HttpMethod.Get, "gallery/models" + Query(page, pageSize, sortType, sortOrder) +
                $"&category={Uri.EscapeDataString(category ?? "")}&publishDate={publishDate}&visibility={visibility}&textFilter={Uri.EscapeDataString(textFilter ?? "")}",
                null, true, cancellationToken);
        }

        public UniTask<APIResponse<GalleryModelListResponseDTO>> GetLikedGalleryModelsAsync(int page, int pageSize, string sortType, string sortOrder,
            string publishDate, string visibility, string textFilter, CancellationToken cancellationToken = default)
        {
            // Same as GetGalleryModelsAsync, but without the category filter.
            return SendAsync<GalleryModelListResponseDTO>(HttpMethod.Get, "gallery/models/liked" + Query(page, pageSize, sortType, sortOrder) +
                $"&publishDate={publishDate}&visibility={visibility}&textFilter={Uri.EscapeDataString(textFilter ?? "")}", null, true, cancellationToken);
        }

        public UniTask<APIResponse<GalleryModelListResponseDTO>> GetMyGalleryModelsAsync(int page, int pageSize, string sortType, string sortOrder,
            string publishStatus, CancellationToken cancellationToken = default)
        {
            // Adds only publishStatus, inserted as given, after paging and sorting.
            return SendAsync<GalleryModelListResponseDTO>(HttpMethod.Get, "gallery/models/mine" + Query(page, pageSize, sortType, sortOrder) +
                $"&publishStatus={publishStatus}", null, true, cancellationToken);
        }

        public UniTask<APIResponse<GalleryLikedStatusResponseDTO>> PostLikedStatusQueryAsync(List<int> modelIds, CancellationToken cancellationToken = default)
        {
            // The body is {"modelIds": [...]}; an empty list still sends the request.
            return SendAsync<GalleryLikedStatusResponseDTO>(HttpMethod.Post, "gallery/models/liked-status", new { modelIds }, true, cancellationToken);
        }

        public UniTask<APIResponse<GalleryModelDTO>> PutLikeAsync(int modelId, bool liked, CancellationToken cancellationToken = default)
        {
            // Sends {"liked": true} or {"liked": false} by PUT. modelId goes into the path as a
            // plain number.
            return SendAsync<GalleryModelDTO>(HttpMethod.Put, $"gallery/models/{modelId}/like", new { liked }, true, cancellationToken);
        }

        public UniTask<APIResponse<GalleryModelDetailsDTO>> GetGalleryModelDetailsAsync(int modelId, CancellationToken cancellationToken = default)
        {
            return SendAsync<GalleryModelDetailsDTO>(HttpMethod.Get, $"gallery/models/{modelId}", null, true, cancellationToken);
        }

        public UniTask<APIResponse<GalleryModelDTO>> PostViewAsync(int modelId, CancellationToken cancellationToken = default)
        {
            // A POST with no body; only the path identifies the model.
            return SendAsync<GalleryModelDTO>(HttpMethod.Post, $"gallery/models/{modelId}/view", null, true, cancellationToken);
        }

        public UniTask<APIResponse<DownloadURLResponseDTO>> GetDownloadURLAsync(int modelId, CancellationToken cancellationToken = default)
        {
            return SendAsync<DownloadURLResponseDTO>(HttpMethod.Get, $"gallery/models/{modelId}/download-url", null, true, cancellationToken);
        }

        public UniTask<APIResponse<GalleryCategoriesResponseDTO>> GetGalleryCategoriesAsync(CancellationToken cancellationToken = default)
        {
            return SendAsync<GalleryCategoriesResponseDTO>(HttpMethod.Get, "gallery/categories", null, true, cancellationToken);
        }

        /// <summary>
        /// Builds the leading part shared by every list query, with sortType and sortOrder inserted
        /// as given. For example, page 2, pageSize 20, "date" and "desc" give
        /// "?page=2&amp;pageSize=20&amp;sortType=date&amp;sortOrder=desc".
        /// </summary>
        private static string Query(int page, int pageSize, string sortType, string sortOrder)
        {
            return $"?page={page}&pageSize={pageSize}&sortType={sortType}&sortOrder={sortOrder}";
        }
    }
}
