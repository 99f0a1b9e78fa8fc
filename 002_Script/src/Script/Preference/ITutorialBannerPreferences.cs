/*
 * Stores one flag that decides whether the tutorial banner is shown.
 */
using Studio.PreferencesFramework;

namespace Script.Preference
{
    public interface ITutorialBannerPreferences : IPreferences<TutorialBannerPreferencesData>
    {
        IPreference<bool> ShowBanner { get; }
    }
}
