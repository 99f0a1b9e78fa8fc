/*
 * Holds the gallery's filter and sort choices, each a PlayerPrefsPreference under the
 * HomeScreenGallery. prefix, and reports changes through FiltersChanged. The constructor
 * subscribes every preference's ValueChanged to one handler, which raises FiltersChanged for a
 * single change. Assigning Data sets all seven with _changingData raised, so the individual events
 * are muted and FiltersChanged fires exactly once afterwards, even when no value differs.
 * DefaultData gathers the defaults, and Key is the class's full name.
 */
using System;
using Studio.DataModel.BackendData;
using Studio.PreferencesFramework;

namespace Script.Preference
{
    /// <summary>
    /// The gallery's filters and sort, kept in the player prefs under "HomeScreenGallery." and their
    /// names; any change raises FiltersChanged once.
    /// </summary>
    public class HomeScreenGalleryPreferences : IHomeScreenGalleryPreferences
    {
        private const string k_KeyPrefix = "HomeScreenGallery.";
        /// <summary>
        /// True only while the Data setter runs; the change handler checks it.
        /// </summary>
        private bool _changingData;

        public HomeScreenGalleryPreferences()
        {
            // Auto-property initializers run before the constructor body, so every preference
            // already exists here.
            CategoryFilter.ValueChanged += Property_ValueChanged;
            SortType.ValueChanged += Property_ValueChanged;
            SortOrder.ValueChanged += Property_ValueChanged;
            PublishDateFilter.ValueChanged += Property_ValueChanged;
            VisibilityFilter.ValueChanged += Property_ValueChanged;
            MyModelsPublishStatusFilter.ValueChanged += Property_ValueChanged;
            MyModelsSortType.ValueChanged += Property_ValueChanged;
        }

        public IPreference<string> CategoryFilter { get; } = new PlayerPrefsPreference<string>(k_KeyPrefix + "CategoryFilter", "");
        public IPreference<GalleryModelSortType> SortType { get; } = new PlayerPrefsPreference<GalleryModelSortType>(k_KeyPrefix + "SortType", GalleryModelSortType.Likes);
        public IPreference<SortOrder> SortOrder { get; } = new PlayerPrefsPreference<SortOrder>(k_KeyPrefix + "SortOrder", Studio.DataModel.BackendData.SortOrder.Descending);
        public IPreference<GalleryPublishDateFilter> PublishDateFilter { get; } = new PlayerPrefsPreference<GalleryPublishDateFilter>(k_KeyPrefix + "PublishDateFilter", GalleryPublishDateFilter.AnyTime);
        public IPreference<GalleryVisibilityFilter> VisibilityFilter { get; } = new PlayerPrefsPreference<GalleryVisibilityFilter>(k_KeyPrefix + "VisibilityFilter", GalleryVisibilityFilter.PublicModel);
        public IPreference<MyModelPublishStatus> MyModelsPublishStatusFilter { get; } = new PlayerPrefsPreference<MyModelPublishStatus>(k_KeyPrefix + "MyModelsPublishStatusFilter", MyModelPublishStatus.All);
        public IPreference<MyModelsSortType> MyModelsSortType { get; } = new PlayerPrefsPreference<MyModelsSortType>(k_KeyPrefix + "MyModelsSortType", Studio.DataModel.BackendData.MyModelsSortType.ModifiedDate);

        public event Action FiltersChanged;

        public HomeScreenGalleryPreferencesData Data
        {
            get => new HomeScreenGalleryPreferencesData
            {
                CategoryFilter = CategoryFilter.Value,
                SortType = SortType.Value,
                SortOrder = SortOrder.Value,
                PublishDateFilter = PublishDateFilter.Value,
                VisibilityFilter = VisibilityFilter.Value,
                MyModelsPublishStatusFilter = MyModelsPublishStatusFilter.Value,
                MyModelsSortType = MyModelsSortType.Value
            };
            set
            {
                // Raised before the first assignment, so the seven ValueChanged calls do not each
                // raise FiltersChanged.
                _changingData = true;
                CategoryFilter.Value = value.CategoryFilter;
                SortType.Value = value.SortType;
                SortOrder.Value = value.SortOrder;
                PublishDateFilter.Value = value.PublishDateFilter;
                VisibilityFilter.Value = value.VisibilityFilter;
                MyModelsPublishStatusFilter.Value = value.MyModelsPublishStatusFilter;
                MyModelsSortType.Value = value.MyModelsSortType;
                _changingData = false;
                FiltersChanged?.Invoke();
            }
        }

        public HomeScreenGalleryPreferencesData DefaultData => new HomeScreenGalleryPreferencesData
        {
            CategoryFilter = CategoryFilter.DefaultValue,
            SortType = SortType.DefaultValue,
            SortOrder = SortOrder.DefaultValue,
            PublishDateFilter = PublishDateFilter.DefaultValue,
            VisibilityFilter = VisibilityFilter.DefaultValue,
            MyModelsPublishStatusFilter = MyModelsPublishStatusFilter.DefaultValue,
            MyModelsSortType = MyModelsSortType.DefaultValue
        };

        public string Key => typeof(HomeScreenGalleryPreferences).FullName;

        /// <summary>
        /// Generic, so one handler fits each preference's ValueChanged whatever its value type. The
        /// old and new values are not compared here.
        /// </summary>
        private void Property_ValueChanged<T>(T oldValue, T newValue)
        {
            if (!_changingData)
            {
                FiltersChanged?.Invoke();
            }
        }
    }
}
