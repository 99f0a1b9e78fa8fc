/*
 * Holds five search settings, each in its own serialized preference asset, and exposes them both
 * one by one and as a LEGOSetSearchPreferencesData snapshot. After Initialize subscribes one
 * handler to every preference, any single change raises FiltersChanged, and Dispose removes those
 * subscriptions. Assigning Data writes all values while the _changingData flag is set, then raises
 * FiltersChanged once.
 */
using System;
using Studio.BFF.Model;
using Studio.PreferencesFramework;
using Infohazard.Core;
using UnityEngine;
using Zenject;

namespace Script.Preference
{
    [CreateAssetMenu(fileName = "LEGOSetSearchPreferences",
        menuName = "Preferences/LEGOSetSearchPreferences")]
    public class LEGOSetSearchPreferences : ScriptableObject, ILEGOSetSearchPreferences,
        IPreferences<LEGOSetSearchPreferencesData>, IInitializable, IDisposable
    {
        private const string k_AssetSaveLocation = "Data/Preferences/LEGOSetSearchPreferences";

        [SerializeField, Expandable(saveLocation: k_AssetSaveLocation, interfaceType: typeof(IPreference<string>))]
        private ScriptableObject _categoryFilter;

        [SerializeField, Expandable(saveLocation: k_AssetSaveLocation, interfaceType: typeof(IPreference<LEGOSetSortTypeDTO>))]
        private ScriptableObject _sortType;

        [SerializeField, Expandable(saveLocation: k_AssetSaveLocation, interfaceType: typeof(IPreference<SortOrderDTO>))]
        private ScriptableObject _sortOrder;

        [SerializeField, Expandable(saveLocation: k_AssetSaveLocation, interfaceType: typeof(IPreference<bool>))]
        private ScriptableObject _completeSetFilter;

        [SerializeField, Expandable(saveLocation: k_AssetSaveLocation, interfaceType: typeof(IPreference<string>))]
        private ScriptableObject _searchText;

        /// <summary>
        /// True only while the Data setter is writing values, so a bulk assignment ends in one
        /// FiltersChanged instead of one per changed value.
        /// </summary>
        private bool _changingData;

        /// <summary>
        /// An unassigned field casts to null and a mismatched asset throws InvalidCastException, so
        /// all five fields must hold matching assets before Initialize, Data or DefaultData is
        /// used.
        /// </summary>
        public IPreference<string> CategoryFilter => (IPreference<string>)_categoryFilter;
        public IPreference<LEGOSetSortTypeDTO> SortType => (IPreference<LEGOSetSortTypeDTO>)_sortType;
        public IPreference<SortOrderDTO> SortOrder => (IPreference<SortOrderDTO>)_sortOrder;
        public IPreference<bool> CompleteSetFilter => (IPreference<bool>)_completeSetFilter;
        public IPreference<string> SearchText => (IPreference<string>)_searchText;

        public event Action FiltersChanged;

        #region IPreferences Implementation

        public LEGOSetSearchPreferencesData Data
        {
            get
            {
                // Copies the current values into a new struct, so a snapshot already returned does
                // not follow later edits to the preferences.
                return new LEGOSetSearchPreferencesData()
                {
                    CategoryFilter = CategoryFilter.Value,
                    SetSortType = SortType.Value,
                    SetSortOrder = SortOrder.Value,
                    CompleteSetFilter = CompleteSetFilter.Value,
                    SearchText = SearchText.Value
                };
            }
            set
            {
                // 데이터를 설정하는 도중에는 FiltersChanged 호출하지 않게
                _changingData = true;
                // Values are written in field order; if a preference raises ValueChanged during
                // these writes, the handler returns early because the flag is set.
                CategoryFilter.Value = value.CategoryFilter;
                SortType.Value = value.SetSortType;
                SortOrder.Value = value.SetSortOrder;
                CompleteSetFilter.Value = value.CompleteSetFilter;
                SearchText.Value = value.SearchText;
                _changingData = false;

                // Fires even when the assigned data equals the current values, since no comparison
                // is made before it.
                FiltersChanged?.Invoke();
            }
        }

        public LEGOSetSearchPreferencesData DefaultData
        {
            get
            {
                return new LEGOSetSearchPreferencesData()
                {
                    CategoryFilter = CategoryFilter.DefaultValue,
                    SetSortType = SortType.DefaultValue,
                    SetSortOrder = SortOrder.DefaultValue,
                    CompleteSetFilter = CompleteSetFilter.DefaultValue,
                    SearchText = SearchText.DefaultValue
                };
            }
        }

        /// <summary>
        /// The key is the namespace-qualified class name, identical for every instance and
        /// different if the class is renamed or moved.
        /// </summary>
        public string Key => typeof(LEGOSetSearchPreferences).FullName;

        #endregion

        /// <summary>
        /// Generic so that one method can be subscribed to the string, enum and bool preferences
        /// alike; both values are ignored and only the fact of a change is forwarded.
        /// </summary>
        private void Property_ValueChanged<T>(T oldValue, T newValue)
        {
            // 데이터 설정 중일 경우 무시
            if (_changingData)
            {
                return;
            }

            FiltersChanged?.Invoke();
        }

        #region IInitializable Implementation

        public void Initialize()
        {
            // 필터링, 정렬, 검색 설정 변경 시 통지
            CategoryFilter.ValueChanged += Property_ValueChanged;
            SortType.ValueChanged += Property_ValueChanged;
            SortOrder.ValueChanged += Property_ValueChanged;
            CompleteSetFilter.ValueChanged += Property_ValueChanged;
            SearchText.ValueChanged += Property_ValueChanged;
        }

        public void Dispose()
        {
            // Uses the same method group as Initialize, so each removed delegate equals the one
            // that was added; without this the preference assets keep a reference to this object
            // through their events.
            CategoryFilter.ValueChanged -= Property_ValueChanged;
            SortType.ValueChanged -= Property_ValueChanged;
            SortOrder.ValueChanged -= Property_ValueChanged;
            CompleteSetFilter.ValueChanged -= Property_ValueChanged;
            SearchText.ValueChanged -= Property_ValueChanged;
        }

        #endregion
    }

    public struct LEGOSetSearchPreferencesData : IEquatable<LEGOSetSearchPreferencesData>
    {
        public string CategoryFilter { get; set; }
        public LEGOSetSortTypeDTO SetSortType { get; set; }
        public SortOrderDTO SetSortOrder { get; set; }
        public bool CompleteSetFilter { get; set; }
        public string SearchText { get; set; }

        public bool Equals(LEGOSetSearchPreferencesData other)
        {
            // Strings are compared by value with ==, so two null strings are equal while null and
            // an empty string are not.
            return CategoryFilter == other.CategoryFilter &&
                   SetSortType == other.SetSortType &&
                   SetSortOrder == other.SetSortOrder &&
                   CompleteSetFilter == other.CompleteSetFilter &&
                   SearchText == other.SearchText;
        }

        public override bool Equals(object obj)
        {
            if (obj is LEGOSetSearchPreferencesData asData)
            {
                return Equals(asData);
            }

            return false;
        }

        public override int GetHashCode()
        {
            // Hashes the same five fields Equals compares, so equal snapshots hash equally; the
            // enums are cast to int before combining.
            return
                HashCode.Combine(CategoryFilter, (int)SetSortType, (int)SetSortOrder, CompleteSetFilter, SearchText);
        }
    }
}
