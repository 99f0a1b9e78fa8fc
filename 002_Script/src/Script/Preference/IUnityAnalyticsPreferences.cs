/*
 * Stores analytics consent state: opted in, opt-in dialog shown, and data previously tracked.
 */
using Studio.PreferencesFramework;
using UnityEngine.Analytics;

namespace Script.Preference
{
	public interface IUnityAnalyticsPreferences : IPreferences<UnityAnalyticsPreferencesData>
	{
		IPreference<bool> IsOptedIn { get; }
		IPreference<bool> HasDisplayedOptInDialog { get; }
		IPreference<bool> HasPreviouslyTrackedData { get; }
	}
}
