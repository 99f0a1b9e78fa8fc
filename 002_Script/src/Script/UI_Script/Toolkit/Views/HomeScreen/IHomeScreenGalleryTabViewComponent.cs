/*
 * Contract between the gallery tab's controller and its view. The observable values carry the
 * user's category, visibility, sort, date and search choices to the controller. The writable
 * properties let the controller push back the total count, the loading state, whether the
 * visibility filter is shown, and the category lists. The two events ask for a filter reset or for
 * more models.
 */
using System;
using Studio.Common.Observables;
using Studio.DataModel.BackendData;
using Studio.UI;
using Studio.UI.Components;

namespace Script.UI_Script.Toolkit.Views.HomeScreen
{
    /// <summary>
    /// The gallery tab: categories, filters, sort, search and the models found.
    /// </summary>
    public interface IHomeScreenGalleryTabViewComponent : IToolkitViewComponent
    {
        public IObservableValue<string> SelectedCategoryNameFilter { get; }
        public IObservableValue<GalleryVisibilityFilter> SelectedVisibilityFilter { get; }
        public IObservableValue<GalleryModelSortType> SelectedSortType { get; }
        public IObservableValue<SortOrder> SelectedSortOrder { get; }
        public IObservableValue<GalleryPublishDateFilter> SelectedPublishedFilter { get; }
        public IObservableValue<string> SearchText { get; }
        public IVirtualListViewComponent<IGalleryItemViewComponent> GalleryItems { get; }
        /// <summary>
        /// Null means no total has been set.
        /// </summary>
        public int? TotalModelCount { get; set; }
        public bool IsLoadingModels { get; set; }
        public bool ShowVisibilityFilter { get; set; }
        public string[] GalleryActivities { get; set; }
        public string[] MainCategories { get; set; }
        public event Action ResetFiltersRequested;
        public event Action LoadMoreModelsRequested;
    }
}
