/*
 * Preference asset holding a ReferenceImageSizeUnit value, creatable from the Unity editor's
 * Create menu.
 */
using Studio.PreferencesFramework;
using UnityEngine;

namespace Script.Preference.PreferenceTypes
{
	[CreateAssetMenu(menuName = "Studio/Preferences/ReferenceImageSizeUnitPreference")]
    public class ReferenceImageSizeUnitPreference : PreferenceBase<ReferenceImageSizeUnit> { }
}
