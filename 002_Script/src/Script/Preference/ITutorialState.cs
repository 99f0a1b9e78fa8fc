/*
 * Tracks tutorial state as preferences; its one flag is CompletedSnailTutorial.
 */
using Studio.PreferencesFramework;

namespace Script.Preference
{
	public interface ITutorialState : IPreferences<TutorialConfigurationData>
	{
		IPreference<bool> CompletedSnailTutorial { get; }
	}
}
