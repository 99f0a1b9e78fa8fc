/*
 * Holds the gallery's filter and sort choices as plain values, so all seven can be read, passed or
 * stored together as one copy. It has no behaviour, and nothing checks that the chosen values fit
 * together.
 */
using Studio.DataModel.BackendData;

namespace Script.Preference
{
    /// <summary>
    /// Value snapshot of the gallery filter and sort preferences.
    /// </summary>
    public struct HomeScreenGalleryPreferencesData
    {
        public string CategoryFilter { get; set; }
        public GalleryModelSortType SortType { get; set; }
        public SortOrder SortOrder { get; set; }
        public GalleryPublishDateFilter PublishDateFilter { get; set; }
        public GalleryVisibilityFilter VisibilityFilter { get; set; }
        public MyModelPublishStatus MyModelsPublishStatusFilter { get; set; }
        public MyModelsSortType MyModelsSortType { get; set; }
    }
}
