/*
 * Contract for the sets tab. The controller reads the user's category, sort, completeness and
 * search choices from the observable values; it writes back the category lists, the result count
 * and the state flags; and it hears reset, paging, sign-in and refresh requests through the
 * events. The sort types here are the DTO types from Studio.BFF.Model rather than the DataModel
 * enums used by the gallery tabs.
 */
using System;
using Studio.BFF.Model;
using Studio.Common.Observables;
using Studio.UI;
using Studio.UI.Components;

namespace Script.UI_Script.Toolkit.Views.HomeScreen
{
    /// <summary>
    /// The sets tab: categories and themes, sort, complete sets, search and the sets found.
    /// </summary>
    public interface IHomeScreenLEGOSetsTabViewComponent : IToolkitViewComponent
    {
        public string[] MainCategories { get; set; }
        public string[] ExtraCategories { get; set; }
        public IObservableValue<string> SelectedCategoryFilter { get; }
        public IObservableValue<LEGOSetSortTypeDTO> SelectedSortType { get; }
        public IObservableValue<SortOrderDTO> SelectedSortOrder { get; }
        public IObservableValue<bool> SelectedCompleteFilter { get; }
        public IObservableValue<string> SearchText { get; }
        public IVirtualListViewComponent<ILEGOSetItemViewComponent> LEGOSetItems { get; }
        public int? TotalResultCount { get; set; }
        public bool IsLoadingResults { get; set; }
        /// <summary>
        /// Written by the controller, while SignInRequested carries the user's request to sign in
        /// back to it.
        /// </summary>
        public bool IsMissingLogin { get; set; }
        public bool ShowRefreshButton { get; set; }
        public event Action ResetFiltersRequested;
        public event Action LoadMoreResultsRequested;
        public event Action SignInRequested;
        public event Action RefreshRequested;
    }
}
