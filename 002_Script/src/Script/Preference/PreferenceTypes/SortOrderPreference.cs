/*
 * Preference asset holding a SortOrder value, creatable from the Unity editor's Create menu.
 */
using Studio.DataModel.BackendData;
using Studio.PreferencesFramework;
using UnityEngine;

namespace Script.Preference.PreferenceTypes
{
	[CreateAssetMenu(menuName = "Studio/Preferences/SortOrderPreference")]
	public class SortOrderPreference : PreferenceBase<SortOrder> { }
}
