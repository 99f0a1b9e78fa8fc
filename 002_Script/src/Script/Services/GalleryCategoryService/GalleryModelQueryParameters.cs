using Studio.DataModel.BackendData;

namespace Script.Services.GalleryCategoryService
{
    /// <summary>
    /// The filters and sort of a gallery category query.
    /// </summary>
    public struct GalleryModelQueryParameters
    {
        public GalleryPublishDateFilter PublishDateFilter { get; set; }
        public GalleryVisibilityFilter VisibilityFilter { get; set; }
        public GalleryModelSortType SortType { get; set; }
        public SortOrder SortOrder { get; set; }
        public string TextFilter { get; set; }
    }
}
