/*
 * Preference asset holding a GalleryModelSortType value, creatable from the Unity editor's Create
 * menu.
 */
using Studio.DataModel.BackendData;
using Studio.PreferencesFramework;
using UnityEngine;

namespace Script.Preference.PreferenceTypes
{
	[CreateAssetMenu(menuName = "Studio/Preferences/SortTypePreference")]
	public class SortTypePreference : PreferenceBase<GalleryModelSortType> { }
}
