/*
 * Preference asset holding a GalleryPublishDateFilter value, creatable from the Unity editor's
 * Create menu.
 */
using Studio.DataModel.BackendData;
using Studio.PreferencesFramework;
using UnityEngine;

namespace Script.Preference.PreferenceTypes
{
	[CreateAssetMenu(menuName = "Studio/Preferences/PublishedFilterPreference")]
	public class PublishedFilterPreference : PreferenceBase<GalleryPublishDateFilter> { }
}
