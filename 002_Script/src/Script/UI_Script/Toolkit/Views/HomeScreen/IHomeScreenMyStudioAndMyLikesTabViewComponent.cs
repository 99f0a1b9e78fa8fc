/*
 * Contract for the tab that holds the My Studio and My Likes inner tabs, with TabView switching
 * between them. The filter and sort values, the loading flag, the login state and the total count
 * are shared by both inner tabs. It carries two sort values of different types, MyModelsSortType
 * and GalleryModelSortType. The events report a login request, the no-results action, a filter
 * reset and a request for more models.
 */
using System;
using Studio.Common.Observables;
using Studio.DataModel.BackendData;
using Studio.UI;
using Studio.UI.Components;

namespace Script.UI_Script.Toolkit.Views.HomeScreen
{
    /// <summary>
    /// The My Studio tab with its two inner tabs, their filters, and the sign-in, loading and
    /// no-results displays they share.
    /// </summary>
    public interface IHomeScreenMyStudioAndMyLikesTabViewComponent : IToolkitViewComponent
    {
        public IHomeScreenMyStudioTabViewComponent MyStudioTab { get; }
        public IHomeScreenMyLikesTabViewComponent MyLikesTab { get; }
        public ITabViewComponent<HomeScreenMyStudioAndMyLikesTab> TabView { get; }
        public IObservableValue<MyModelPublishStatus> SelectedPublishStatus { get; }
        public IObservableValue<GalleryVisibilityFilter> SelectedVisibilityFilter { get; }
        public IObservableValue<MyModelsSortType> SelectedMyModelsSortType { get; }
        public IObservableValue<GalleryModelSortType> SelectedSortType { get; }
        public IObservableValue<SortOrder> SelectedSortOrder { get; }
        public IObservableValue<GalleryPublishDateFilter> SelectedPublishedFilter { get; }
        public bool IsLoadingModels { get; set; }
        public bool IsLoggedIn { get; set; }
        /// <summary>
        /// Null means no total has been set.
        /// </summary>
        public int? TotalModelCount { get; set; }
        public event Action LoginButtonPressed;
        public event Action NoResultsActionRequested;
        public event Action ResetFiltersRequested;
        public event Action LoadMoreModelsRequested;
    }
}
