/*
 * Exposes two boolean player-prefs preferences and bundles them into one data value for reading,
 * writing and resetting. Data reads both current values into a fresh value, and its setter writes
 * each back in turn. DefaultData builds the same shape from the defaults, both true here. Key
 * names the store after the class's full type name.
 */
using Studio.PreferencesFramework;

namespace Script.Preference
{
    /// <summary>
    /// Whether the home screen opens at start, kept in the player prefs under "HomeScreen." and its name.
    /// </summary>
    public class HomeScreenPreferences : IHomeScreenPreferences
    {
        private const string k_KeyPrefix = "HomeScreen.";

        /// <summary>
        /// The full stored key is "HomeScreen.ShowOnStart"; it reads true until something writes
        /// it.
        /// </summary>
        public IPreference<bool> ShowOnStart { get; } = new PlayerPrefsPreference<bool>(k_KeyPrefix + "ShowOnStart", true);
        public IPreference<bool> IsFirstLaunch { get; } = new PlayerPrefsPreference<bool>(k_KeyPrefix + "IsFirstLaunch", true);

        public HomeScreenPreferencesData Data
        {
            get => new HomeScreenPreferencesData { ShowOnStart = ShowOnStart.Value, IsFirstLaunch = IsFirstLaunch.Value };
            set
            {
                ShowOnStart.Value = value.ShowOnStart;
                IsFirstLaunch.Value = value.IsFirstLaunch;
            }
        }

        public HomeScreenPreferencesData DefaultData =>
            new HomeScreenPreferencesData { ShowOnStart = ShowOnStart.DefaultValue, IsFirstLaunch = IsFirstLaunch.DefaultValue };

        public string Key => typeof(HomeScreenPreferences).FullName;
    }
}
