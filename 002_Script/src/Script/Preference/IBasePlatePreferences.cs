/*
 * Baseplate settings as typed preferences: a hidden flag, an auto-size flag, and a manual stud
 * size along X and Z.
 */
using Studio.PreferencesFramework;

namespace Script.Preference
{
	public interface IBasePlatePreferences : IPreferences<BasePlatePreferencesData>
	{
		IPreference<bool> IsHidden { get; }
		IPreference<bool> IsAutoSized { get; }
		IPreference<int> ManualStudSizeX { get; }
		IPreference<int> ManualStudSizeZ { get; }
	}
}
