/*
 * Preference asset holding a SortOrderDTO value, creatable from the Unity editor's Create menu.
 */
using Studio.BFF.Model;
using Studio.PreferencesFramework;
using UnityEngine;

namespace Script.Preference.PreferenceTypes
{
	[CreateAssetMenu(menuName = "Studio/Preferences/SortOrderPreference")]
	public class BLSortOrderPreference : PreferenceBase<SortOrderDTO> { }
}
