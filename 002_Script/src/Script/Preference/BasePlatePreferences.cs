/*
 * Settings for the base plate, each a PlayerPrefsPreference under the BasePlate. prefix, read and
 * written together through Data. DefaultData gathers the defaults, so assigning it to Data
 * restores them. Key is the class's full name.
 */
using Studio.PreferencesFramework;

namespace Script.Preference
{
    /// <summary>
    /// The ground plate under the model, kept in the player prefs under "BasePlate." and its name:
    /// shown and auto-sized by default, else a manual stud count.
    /// </summary>
    public class BasePlatePreferences : IBasePlatePreferences
    {
        private const string k_KeyPrefix = "BasePlate.";

        public IPreference<bool> IsHidden { get; } = new PlayerPrefsPreference<bool>(k_KeyPrefix + "IsHidden", false);
        /// <summary>
        /// By default the plate is shown and auto-sized, and the manual size is 32 by 32 studs.
        /// </summary>
        public IPreference<bool> IsAutoSized { get; } = new PlayerPrefsPreference<bool>(k_KeyPrefix + "IsAutoSized", true);
        public IPreference<int> ManualStudSizeX { get; } = new PlayerPrefsPreference<int>(k_KeyPrefix + "ManualStudSizeX", 32);
        public IPreference<int> ManualStudSizeZ { get; } = new PlayerPrefsPreference<int>(k_KeyPrefix + "ManualStudSizeZ", 32);

        /// <summary>
        /// Each get builds a new snapshot, so editing it changes nothing stored until it is
        /// assigned back.
        /// </summary>
        public BasePlatePreferencesData Data
        {
            get => new BasePlatePreferencesData
            {
                IsHidden = IsHidden.Value,
                IsAutoSized = IsAutoSized.Value,
                ManualStudSizeX = ManualStudSizeX.Value,
                ManualStudSizeZ = ManualStudSizeZ.Value,
            };
            set
            {
                IsHidden.Value = value.IsHidden;
                IsAutoSized.Value = value.IsAutoSized;
                ManualStudSizeX.Value = value.ManualStudSizeX;
                ManualStudSizeZ.Value = value.ManualStudSizeZ;
            }
        }

        public BasePlatePreferencesData DefaultData => new BasePlatePreferencesData
        {
            IsHidden = IsHidden.DefaultValue,
            IsAutoSized = IsAutoSized.DefaultValue,
            ManualStudSizeX = ManualStudSizeX.DefaultValue,
            ManualStudSizeZ = ManualStudSizeZ.DefaultValue,
        };

        public string Key => typeof(BasePlatePreferences).FullName;
    }
}
