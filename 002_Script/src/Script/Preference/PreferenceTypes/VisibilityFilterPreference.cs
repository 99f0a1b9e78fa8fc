/*
 * Preference asset holding a GalleryVisibilityFilter value, creatable from the Unity editor's
 * Create menu.
 */
using Studio.DataModel.BackendData;
using Studio.PreferencesFramework;
using UnityEngine;

namespace Script.Preference.PreferenceTypes
{
	[CreateAssetMenu(menuName = "Studio/Preferences/VisibilityFilterPreference")]
	public class VisibilityFilterPreference : PreferenceBase<GalleryVisibilityFilter> { }
}
