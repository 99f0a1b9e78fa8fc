/*
 * Two home screen flags: whether to show it on start, and whether this is the first launch.
 */
using Studio.PreferencesFramework;

namespace Script.Preference
{
	public interface IHomeScreenPreferences : IPreferences<HomeScreenPreferencesData>
	{
		IPreference<bool> ShowOnStart { get; }
		IPreference<bool> IsFirstLaunch { get; }
	}
}
