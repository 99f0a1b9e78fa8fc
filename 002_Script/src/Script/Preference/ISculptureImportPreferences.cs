/*
 * Holds the sculpture import settings as typed preferences: result size, skin and base thickness,
 * brick merging, layer color filling, up direction, which 1xN and 2xN bricks may be used, and
 * whether steps and a submodel are generated.
 */
using Studio.PreferencesFramework;

namespace Script.Preference
{
	public interface ISculptureImportPreferences : IPreferences<SculptureImportPreferencesData>
	{
		IPreference<int> ResultSize { get; }
		IPreference<int> SkinThickness { get; }
		IPreference<int> BaseThickness { get; }
		IPreference<bool> MergeBricks { get; }
		IPreference<bool> FillColorsForLayers { get; }

		IPreference<int> UpDirection { get; }

		IPreference<bool> Use1x2 { get; }
		IPreference<bool> Use1x3 { get; }
		IPreference<bool> Use1x4 { get; }
		IPreference<bool> Use1x6 { get; }
		IPreference<bool> Use1x8 { get; }

		IPreference<bool> Use2x2 { get; }
		IPreference<bool> Use2x3 { get; }
		IPreference<bool> Use2x4 { get; }
		IPreference<bool> Use2x6 { get; }
		IPreference<bool> Use2x8 { get; }
		IPreference<bool> GenerateSteps { get; }
		IPreference<bool> GenerateSubModel { get; }
}
}
