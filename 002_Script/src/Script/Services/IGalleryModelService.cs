/*
 * Gives asynchronous access to the gallery: paged model queries with sort, filter and search
 * options, like checks and updates, downloading a model to a path, model details, and recording a
 * view. Every call takes an optional CancellationToken, which defaults to CancellationToken.None.
 */
using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.DataModel.BackendData;
using Script.UI_Script;

namespace Script.Services
{
	public interface IGalleryModelService
	{
		/// <summary>
		/// The defaults return public models from any time in the Recommend category with no search
		/// text, newest publish date first.
		/// </summary>
		UniTask<PagedResult<GalleryModel>> GetModelsAsync(int page, int pageSize, GalleryModelSortType sortType = GalleryModelSortType.PublishDate, SortOrder sortOrder = SortOrder.Descending, GalleryPublishDateFilter publishedFilter = GalleryPublishDateFilter.AnyTime, GalleryVisibilityFilter visibilityFilter = GalleryVisibilityFilter.PublicModel, GalleryCategoryFilter categoryFilter = GalleryCategoryFilter.Recommend, string searchText = "", CancellationToken cancellationToken = default);
		/// <summary>
		/// This has the same parameters as GetModelsAsync but no category filter, and it sorts by
		/// StaffPick by default.
		/// </summary>
		UniTask<PagedResult<GalleryModel>> GetStaffPickedModelsAsync(int page, int pageSize, GalleryModelSortType sortType = GalleryModelSortType.StaffPick, SortOrder sortOrder = SortOrder.Descending, GalleryPublishDateFilter publishedFilter = GalleryPublishDateFilter.AnyTime, GalleryVisibilityFilter visibilityFilter = GalleryVisibilityFilter.PublicModel, string searchText = "", CancellationToken cancellationToken = default);
		UniTask<bool[]> AreLikedAsync(System.Collections.Generic.List<int> modelIds, CancellationToken cancellationToken = default);
		/// <summary>
		/// In this method publishedFilter comes before sortType, unlike GetModelsAsync, so
		/// positional arguments cannot be copied between the two.
		/// </summary>
		UniTask<PagedResult<GalleryModel>> GetMyLikedModelsAsync(int page, int pageSize, GalleryPublishDateFilter publishedFilter = GalleryPublishDateFilter.AnyTime, GalleryModelSortType sortType = GalleryModelSortType.StaffPick, SortOrder sortOrder = SortOrder.Descending, GalleryVisibilityFilter visibilityFilter = GalleryVisibilityFilter.PublicModel, GalleryCategoryFilter categoryFilter = GalleryCategoryFilter.Recommend, string searchText = "", CancellationToken cancellationToken = default);
		UniTask UpdateLikeAsync(int modelId, bool newLikeStatus, CancellationToken cancellationToken = default);

		/// <summary>
		/// My models default to modified date, descending, with publish status StudioGallery. This
		/// method takes no search or category parameter.
		/// </summary>
		UniTask<PagedResult<GalleryModel>> GetMyModelsAsync(int page, int pageSize, MyModelsSortType sortType = MyModelsSortType.ModifiedDate, SortOrder sortOrder = SortOrder.Descending, MyModelPublishStatus publishStatus = MyModelPublishStatus.StudioGallery, CancellationToken cancellationToken = default);
		
		/// <summary>
		/// path is where the downloaded model is written.
		/// </summary>
		UniTask DownloadModelAsync(int modelId, string path, CancellationToken cancellationToken = default);
		
		UniTask<GalleryModelDetails> GetModelDetailsAsync(int modelId, CancellationToken cancellationToken = default);
		
		UniTask ViewGalleryModelAsync(int modelId, CancellationToken cancellationToken = default);
	}
}
