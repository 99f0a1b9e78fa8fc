/*
 * Preference asset holding a MyModelPublishStatus value; its DefaultValue override only returns
 * the base class's value.
 */
using Studio.DataModel.BackendData;
using Studio.PreferencesFramework;
using UnityEngine;

namespace Script.Preference.PreferenceTypes
{
	[CreateAssetMenu(menuName = "Studio/Preferences/PublishStatusPreference")]
	public class PublishStatusPreference : PreferenceBase<MyModelPublishStatus> 
	{
        public override MyModelPublishStatus DefaultValue { get => base.DefaultValue; }
	}
}
