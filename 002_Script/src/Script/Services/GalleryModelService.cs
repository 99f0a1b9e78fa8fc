/*
 * Wraps the gallery model API for listing, liking, viewing, detail lookup and downloading. List
 * calls turn their enum filters into strings, send them, and pass the response to ToPagedResult.
 * ToPagedResult maps a success and turns a refusal into a logged warning and null. Like,
 * like-status, view and download calls throw on a refusal through EnsureSuccessStatusCode. A
 * download takes two requests: the API first returns a URL, then the request client fetches the
 * file, which is streamed into a side file and moved into place.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.Application.Mapping;
using Studio.BFF.API;
using Studio.Common.Client;
using Studio.DataModel.BackendData;
using UnityEngine;

namespace Script.Services
{
    /// <summary>
    /// The gallery through the backend: lists, likes, details, views and model files. A list or
    /// details call the backend refuses gives null; a like, view or download it refuses throws.
    /// </summary>
    public class GalleryModelService : IGalleryModelService
    {
        /// <summary>
        /// This name is sent as the category whenever staff picks are listed.
        /// </summary>
        public const string StaffPicksCategoryName = "Staff Picks";

        private readonly IGalleryModelAPI _galleryModelAPI;
        private readonly IRequestClient _requestClient;

        public GalleryModelService(IGalleryModelAPI galleryModelAPI, IRequestClient requestClient)
        {
            _galleryModelAPI = galleryModelAPI;
            _requestClient = requestClient;
        }

        public async UniTask<PagedResult<GalleryModel>> GetModelsAsync(int page, int pageSize, GalleryModelSortType sortType = GalleryModelSortType.PublishDate,
            SortOrder sortOrder = SortOrder.Descending, GalleryPublishDateFilter publishedFilter = GalleryPublishDateFilter.AnyTime,
            GalleryVisibilityFilter visibilityFilter = GalleryVisibilityFilter.PublicModel, GalleryCategoryFilter categoryFilter = GalleryCategoryFilter.Recommend,
            string searchText = "", CancellationToken cancellationToken = default)
        {
            // All means no category filter and is sent as an empty string; any other value is sent
            // as its display name.
            var category = categoryFilter == GalleryCategoryFilter.All ? "" : categoryFilter.GetDisplayName();
            return ToPagedResult(await _galleryModelAPI.GetGalleryModelsAsync(page, pageSize, category, sortType.ToString(), sortOrder.ToString(),
                publishedFilter.ToString(), visibilityFilter.ToString(), searchText, cancellationToken));
        }

        /// <summary>
        /// The default sort here is by staff pick, while GetModelsAsync sorts by publish date by
        /// default.
        /// </summary>
        public async UniTask<PagedResult<GalleryModel>> GetStaffPickedModelsAsync(int page, int pageSize, GalleryModelSortType sortType = GalleryModelSortType.StaffPick,
            SortOrder sortOrder = SortOrder.Descending, GalleryPublishDateFilter publishedFilter = GalleryPublishDateFilter.AnyTime,
            GalleryVisibilityFilter visibilityFilter = GalleryVisibilityFilter.PublicModel, string searchText = "", CancellationToken cancellationToken = default)
        {
            return ToPagedResult(await _galleryModelAPI.GetGalleryModelsAsync(page, pageSize, StaffPicksCategoryName, sortType.ToString(), sortOrder.ToString(),
                publishedFilter.ToString(), visibilityFilter.ToString(), searchText, cancellationToken));
        }

        public async UniTask<bool[]> AreLikedAsync(List<int> modelIds, CancellationToken cancellationToken = default)
        {
            var response = await _galleryModelAPI.PostLikedStatusQueryAsync(modelIds, cancellationToken);
            response.EnsureSuccessStatusCode();
            // The backend's liked flags are copied into an array in the order the response gives
            // them.
            return response.Data.Liked.ToArray();
        }

        public async UniTask<PagedResult<GalleryModel>> GetMyLikedModelsAsync(int page, int pageSize, GalleryPublishDateFilter publishedFilter = GalleryPublishDateFilter.AnyTime,
            GalleryModelSortType sortType = GalleryModelSortType.StaffPick, SortOrder sortOrder = SortOrder.Descending,
            GalleryVisibilityFilter visibilityFilter = GalleryVisibilityFilter.PublicModel, GalleryCategoryFilter categoryFilter = GalleryCategoryFilter.Recommend,
            string searchText = "", CancellationToken cancellationToken = default)
        {
            return ToPagedResult(await _galleryModelAPI.GetLikedGalleryModelsAsync(page, pageSize, sortType.ToString(), sortOrder.ToString(),
                publishedFilter.ToString(), visibilityFilter.ToString(), searchText, cancellationToken));
        }

        /// <summary>
        /// Sends the wanted like state itself, not a toggle; a refusal throws.
        /// </summary>
        public async UniTask UpdateLikeAsync(int modelId, bool newLikeStatus, CancellationToken cancellationToken = default)
        {
            (await _galleryModelAPI.PutLikeAsync(modelId, newLikeStatus, cancellationToken)).EnsureSuccessStatusCode();
        }

        public async UniTask<PagedResult<GalleryModel>> GetMyModelsAsync(int page, int pageSize, MyModelsSortType sortType = MyModelsSortType.ModifiedDate,
            SortOrder sortOrder = SortOrder.Descending, MyModelPublishStatus publishStatus = MyModelPublishStatus.StudioGallery,
            CancellationToken cancellationToken = default)
        {
            return ToPagedResult(await _galleryModelAPI.GetMyGalleryModelsAsync(page, pageSize, sortType.ToString(), sortOrder.ToString(),
                publishStatus.ToString(), cancellationToken));
        }

        public async UniTask DownloadModelAsync(int modelId, string path, CancellationToken cancellationToken = default)
        {
            // A refused URL request throws before any file or folder is touched.
            var response = await _galleryModelAPI.GetDownloadURLAsync(modelId, cancellationToken);
            response.EnsureSuccessStatusCode();

            using var request = _requestClient.CreateRequest(HttpMethod.Get, response.Data.Url);
            using var result = await request.SendAsync(cancellationToken);
            result.EnsureSuccessStatusCode();
            // Creates the target's folder first, because File.Create below needs the folder to
            // exist.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // Written beside the target first, so a failed download leaves no partial model file.
            var partialPath = path + ".part";
            // Both streams are disposed when this block ends, so the file is closed before it is
            // renamed.
            await using (var file = File.Create(partialPath))
            await using (var content = await result.ReadContentAsStreamAsync(cancellationToken))
            {
                await content.CopyToAsync(file, cancellationToken);
            }
            // The overwrite flag replaces any model already at path, so downloading the same model
            // again updates the file in place.
            File.Move(partialPath, path, true);
        }

        /// <summary>
        /// Unlike likes and views, a refused details request does not throw; it logs a warning and
        /// returns null.
        /// </summary>
        public async UniTask<GalleryModelDetails> GetModelDetailsAsync(int modelId, CancellationToken cancellationToken = default)
        {
            var response = await _galleryModelAPI.GetGalleryModelDetailsAsync(modelId, cancellationToken);
            if (!response.StatusCodeIsOk)
            {
                Debug.LogWarning($"Gallery model {modelId} details: {response.StatusCode} {response.ErrorText}");
                return null;
            }

            return response.Data.MapToDataModel();
        }

        public async UniTask ViewGalleryModelAsync(int modelId, CancellationToken cancellationToken = default)
        {
            (await _galleryModelAPI.PostViewAsync(modelId, cancellationToken)).EnsureSuccessStatusCode();
        }

        /// <summary>
        /// Every list call goes through here, so all of their refusals are logged under the same
        /// "Gallery models" prefix.
        /// </summary>
        private static PagedResult<GalleryModel> ToPagedResult(APIResponse<Studio.BFF.Model.GalleryModelListResponseDTO> response)
        {
            if (!response.StatusCodeIsOk)
            {
                Debug.LogWarning($"Gallery models: {response.StatusCode} {response.ErrorText}");
                return null;
            }

            return response.Data.MapToDataModel();
        }
    }
}
