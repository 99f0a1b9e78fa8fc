/*
 * Preference asset holding the exporter's LXFMLVersion, imported under an alias, and creatable
 * from the Unity Create menu.
 */
using Studio.PreferencesFramework;
using UnityEngine;
using ExporterLXFMLVersion = Script.UI_Script.Exporter.LXFMLVersion;

namespace Script.Preference.PreferenceTypes
{
	[CreateAssetMenu(menuName = "Studio/Preferences/LXFMLVersionPreference")]
	public class LXFMLVersionPreference : PreferenceBase<ExporterLXFMLVersion> { }
}
