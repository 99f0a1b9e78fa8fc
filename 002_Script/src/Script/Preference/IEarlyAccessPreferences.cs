/*
 * Holds one early-access setting: whether the feedback banner is shown.
 */
using Studio.PreferencesFramework;

namespace Script.Preference
{
    public interface IEarlyAccessPreferences : IPreferences<EarlyAccessPreferencesData>
    {
        IPreference<bool> ShowFeedbackBanner { get; }
    }
}
