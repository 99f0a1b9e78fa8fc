using System;
using Studio.DataModel.BackendData;
using Studio.PreferencesFramework;

namespace Script.Preference
{
	/// <summary>
	/// Filter and sort choices for the home screen gallery, kept between sessions.
	/// </summary>
	public interface IHomeScreenGalleryPreferences : IPreferences<HomeScreenGalleryPreferencesData>
	{
		/// <summary>
		/// Filter by Category
		/// </summary>
		public IPreference<string> CategoryFilter { get; }
		/// <summary>
		/// Sort by
		/// </summary>
		public IPreference<GalleryModelSortType> SortType { get; }
		/// <summary>
		/// Ascending / Descending
		/// </summary>
		public IPreference<SortOrder> SortOrder { get; }
		/// <summary>
		/// Created in / Never Published
		/// </summary>
		public IPreference<GalleryPublishDateFilter> PublishDateFilter { get; }
		/// <summary>
		/// Public Shared / Published PriviNex Only
		/// </summary>
		public IPreference<GalleryVisibilityFilter> VisibilityFilter { get; }
		/// <summary>
		/// Published in PriviNex Store / Privately in Studio
		/// </summary>
		public IPreference<MyModelPublishStatus> MyModelsPublishStatusFilter { get; }
		/// <summary>
		/// Sort Type for My models
		/// </summary>
		public IPreference<MyModelsSortType> MyModelsSortType { get; }
		/// <summary>
		/// Raised when any of the filters change
		/// </summary>
		public event Action FiltersChanged;
	}
}
