/*
 * Stores the recent widget's width, height and X/Y position as integer preferences, plus whether
 * it is hidden.
 */
using Studio.PreferencesFramework;

namespace Script.Preference
{
	public interface IRecentWidgetPreferences : IPreferences<RecentWidgetPreferencesData>
	{
		IPreference<int> Width { get; }
		IPreference<int> Height { get; }
		IPreference<int> PosX { get; }
		IPreference<int> PosY { get; }
		IPreference<bool> IsHidden { get; }
	}
}
