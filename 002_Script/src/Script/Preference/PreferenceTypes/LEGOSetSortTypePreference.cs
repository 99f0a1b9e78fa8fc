/*
 * Preference asset holding a LEGOSetSortTypeDTO value, creatable from the Unity editor's Create
 * menu.
 */
using Studio.BFF.Model;
using Studio.PreferencesFramework;
using UnityEngine;

namespace Script.Preference.PreferenceTypes
{
	[CreateAssetMenu(menuName = "Studio/Preferences/LEGOSetSortTypePreference")]
	public class LEGOSetSortTypePreference : PreferenceBase<LEGOSetSortTypeDTO> { }
}
