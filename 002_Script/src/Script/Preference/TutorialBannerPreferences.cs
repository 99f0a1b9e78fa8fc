/*
 * Wraps one boolean player-prefs preference, stored under "HomeScreen.ShowTutorialBanner" with a
 * default of true, and exposes it as a data value. Data reads or writes it, DefaultData gives the
 * default, and Key is the class's full type name.
 */
using Studio.PreferencesFramework;

namespace Script.Preference
{
    /// <summary>
    /// Whether the tutorial banner shows, kept in the player prefs.
    /// </summary>
    public class TutorialBannerPreferences : ITutorialBannerPreferences
    {
        public IPreference<bool> ShowBanner { get; } = new PlayerPrefsPreference<bool>("HomeScreen.ShowTutorialBanner", true);

        public TutorialBannerPreferencesData Data
        {
            get => new TutorialBannerPreferencesData { ShowBanner = ShowBanner.Value };
            set => ShowBanner.Value = value.ShowBanner;
        }

        public TutorialBannerPreferencesData DefaultData => new TutorialBannerPreferencesData { ShowBanner = ShowBanner.DefaultValue };

        public string Key => typeof(TutorialBannerPreferences).FullName;
    }
}
