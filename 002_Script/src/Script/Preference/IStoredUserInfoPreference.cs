/*
 * Stores one string Id preference, without deriving from IPreferences.
 */
using Studio.PreferencesFramework;

namespace Script.Preference
{
    public interface IStoredUserInfoPreference
    {
        IPreference<string> Id { get; }
    }
}
