/*
 * Preference asset holding a MyModelsSortType value, creatable from the Unity editor's Create
 * menu.
 */
using Studio.DataModel.BackendData;
using Studio.PreferencesFramework;
using UnityEngine;

namespace Script.Preference.PreferenceTypes
{
	[CreateAssetMenu(menuName = "Studio/Preferences/MyModelsSortTypePreference")]
	public class MyModelsSortTypePreference : PreferenceBase<MyModelsSortType> { }
}
