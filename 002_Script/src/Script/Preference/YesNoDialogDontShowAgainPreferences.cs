/*
 * Keeps four "don't show again" flags for yes/no dialogs and copies them as a group to and from a
 * snapshot struct, with defaults read from each preference. Two flags are stored as BoolPreference
 * fields and used directly. The other two are untyped ScriptableObject fields that are cast to
 * IPreference<bool> on access.
 */
using Infohazard.Core;
using Studio.PreferencesFramework.PreferenceTypes;
using Studio.PreferencesFramework;
using UnityEngine;

namespace Script.Preference
{
	[CreateAssetMenu(fileName = "YesNoDialogDontShowAgainPreferences", menuName = "Preferences/YesNoDialogDontShowAgainPreferences")]
	public class YesNoDialogDontShowAgainPreferences : ScriptableObject, IPreferences<YesNoDialogDontShowAgainPreferencesData>
	{
        /// <summary>
        /// Typed field: the inspector accepts only a BoolPreference here, so the accessor needs no
        /// cast.
        /// </summary>
        [SerializeField]
        private BoolPreference _dontShowInstGeneratingSteps;

        [SerializeField]
        private BoolPreference _dontShowInstReorderSortByOption;

        /// <summary>
        /// Untyped field: any ScriptableObject can be assigned, but the accessor's cast throws
        /// unless the asset implements IPreference&lt;bool&gt;.
        /// </summary>
        [SerializeField]
        [Expandable(false, null, true, false, typeof(IPreference<bool>))]
        private ScriptableObject _dontShowLEGOSetPaletteMessage;

        [SerializeField]
        [Expandable(false, null, true, false, typeof(IPreference<bool>))]
        private ScriptableObject _dontShowFirstTimeSignInMessage;

        public IPreference<bool> DontShowInstGeneratingSteps => _dontShowInstGeneratingSteps;
        public IPreference<bool> DontShowInstReorderSortByOption => _dontShowInstReorderSortByOption;
        public IPreference<bool> DontShowLEGOSetPaletteMessage => (IPreference<bool>)_dontShowLEGOSetPaletteMessage;
        public IPreference<bool> DontShowFirstTimeSignInMessage => (IPreference<bool>)_dontShowFirstTimeSignInMessage;

		public YesNoDialogDontShowAgainPreferencesData Data
		{
			get
			{
				return new YesNoDialogDontShowAgainPreferencesData
				{
					DontShowInstGeneratingSteps = DontShowInstGeneratingSteps.Value,
					DontShowInstReorderSortByOption = DontShowInstReorderSortByOption.Value,
					DontShowLEGOSetPaletteMessage = DontShowLEGOSetPaletteMessage.Value,
					DontShowFirstTimeSignInMessage = DontShowFirstTimeSignInMessage.Value,
				};
			}
			// Writes each flag in turn, so a failure partway through leaves the earlier flags
			// already updated.
			set
			{
				DontShowInstGeneratingSteps.Value = value.DontShowInstGeneratingSteps;
				DontShowInstReorderSortByOption.Value = value.DontShowInstReorderSortByOption;
				DontShowLEGOSetPaletteMessage.Value = value.DontShowLEGOSetPaletteMessage;
				DontShowFirstTimeSignInMessage.Value = value.DontShowFirstTimeSignInMessage;
			}
		}

		/// <summary>
		/// Builds the snapshot from each preference's DefaultValue, which can differ from the
		/// struct's all-false default.
		/// </summary>
		public YesNoDialogDontShowAgainPreferencesData DefaultData
		{
			get
			{
				return new YesNoDialogDontShowAgainPreferencesData
				{
					DontShowInstGeneratingSteps = DontShowInstGeneratingSteps.DefaultValue,
					DontShowInstReorderSortByOption = DontShowInstReorderSortByOption.DefaultValue,
					DontShowLEGOSetPaletteMessage = DontShowLEGOSetPaletteMessage.DefaultValue,
					DontShowFirstTimeSignInMessage = DontShowFirstTimeSignInMessage.DefaultValue,
				};
			}
		}

		/// <summary>
		/// The key is the full type name, so renaming or moving the class changes the key.
		/// </summary>
		public string Key => typeof(YesNoDialogDontShowAgainPreferences).FullName;
	}

	public struct YesNoDialogDontShowAgainPreferencesData
	{
		public bool DontShowInstGeneratingSteps { get; set; }
		public bool DontShowInstReorderSortByOption { get; set; }
		public bool DontShowLEGOSetPaletteMessage { get; set; }
		public bool DontShowFirstTimeSignInMessage { get; set; }
	}
}
