using System;
using Studio.BFF.Model;
using Studio.PreferencesFramework;

namespace Script.Preference
{
	/// <summary>
	/// Filter, sort and search choices for the LEGO set search.
	/// </summary>
	public interface ILEGOSetSearchPreferences : IPreferences<LEGOSetSearchPreferencesData>
	{
		/// <summary>
		/// Filter by Category
		/// </summary>
		public IPreference<string> CategoryFilter { get; }
		/// <summary>
		/// Sort by
		/// </summary>
		public IPreference<LEGOSetSortTypeDTO> SortType { get; }
		/// <summary>
		/// Ascending / Descending
		/// </summary>
		public IPreference<SortOrderDTO> SortOrder { get; }
        /// <summary>
        /// Complete sets / Incomplete sets
        /// </summary>
        public IPreference<bool> CompleteSetFilter { get; }
		/// <summary>
		/// The search input text.
		/// </summary>
		public IPreference<string> SearchText { get; }
		/// <summary>
		/// Raised when any of the filters change
		/// </summary>
		public event Action FiltersChanged;
	}
}
