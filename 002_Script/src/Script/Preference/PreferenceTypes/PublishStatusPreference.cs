using Studio.DataModel.BackendData;
using Studio.PreferencesFramework;
using UnityEngine;

namespace Script.Preference.PreferenceTypes
{
	[CreateAssetMenu(menuName = "Studio/Preferences/PublishStatusPreference")]
	public class PublishStatusPreference : PreferenceBase<MyModelPublishStatus> 
	{
        /// <summary>
        /// Masking with 0 makes the default always the enum's zero value, whatever the base default
        /// is.
        /// </summary>
        public override MyModelPublishStatus DefaultValue { get => base.DefaultValue & 0; }
	}
}
