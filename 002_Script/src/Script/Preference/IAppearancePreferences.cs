/*
 * Exposes the appearance settings as separate typed preferences, each an IPreference, grouped
 * under the AppearancePreferencesData record that the IPreferences base is typed on.
 */
using Studio.PreferencesFramework;
using UnityEngine;

namespace Script.Preference
{
	public interface IAppearancePreferences : IPreferences<AppearancePreferencesData>
	{
		IPreference<Color> BackGroundColor { get; }
		IPreference<bool> OutlineEdge { get; }
		IPreference<int> RenderingQuality { get; }
		IPreference<bool> DuplexGround { get; }
		IPreference<bool> UseMaxFrameRate60 { get; }
		
		IPreference<bool> ShowOriginIndicator { get; }
		IPreference<bool> UseLargeGizmo { get; }
	}
}
