/*
 * Groups three bool preference assets for analytics consent: opted in, opt-in dialog already
 * shown, and data tracked before. Data moves all three together to and from a snapshot struct
 * through each asset's Value. DefaultData takes each asset's own default.
 */
using Infohazard.Core;
using Studio.PreferencesFramework;
using UnityEngine;

namespace Script.Preference
{
	public class UnityAnalyticsPreferences : ScriptableObject, IUnityAnalyticsPreferences
	{
		private const string k_AssetSaveLocation = "Data/Preferences/UnityAnalyticsPreferences";

		[SerializeField]
		[Expandable(false, k_AssetSaveLocation, true, false, typeof(IPreference<bool>))]
		private ScriptableObject _isOptedIn;

		[SerializeField]
		[Expandable(false, k_AssetSaveLocation, true, false, typeof(IPreference<bool>))]
		private ScriptableObject _hasDisplayedOptInDialog;

		[SerializeField]
		[Expandable(false, k_AssetSaveLocation, true, false, typeof(IPreference<bool>))]
		private ScriptableObject _hasPreviouslyTrackedData;
		
		/// <summary>
		/// Each accessor casts its serialized asset on use, and throws if the asset is not an
		/// IPreference&lt;bool&gt;.
		/// </summary>
		public IPreference<bool> IsOptedIn => (IPreference<bool>)_isOptedIn;

		public IPreference<bool> HasDisplayedOptInDialog => (IPreference<bool>)_hasDisplayedOptInDialog;
		public IPreference<bool> HasPreviouslyTrackedData => (IPreference<bool>)_hasPreviouslyTrackedData;

		public UnityAnalyticsPreferencesData Data
		{
			get
			{
				return new UnityAnalyticsPreferencesData
				{
					IsOptedIn = IsOptedIn.Value,
					HasDisplayedOptInDialog = HasDisplayedOptInDialog.Value,
					HasPreviouslyTrackedData = HasPreviouslyTrackedData.Value
				};
			}
			// Writes the three values one after another, so an exception partway through leaves
			// the earlier ones already changed.
			set
			{
				IsOptedIn.Value = value.IsOptedIn; 
				HasDisplayedOptInDialog.Value = value.HasDisplayedOptInDialog;
				HasPreviouslyTrackedData.Value = value.HasPreviouslyTrackedData;
			}
		}

		public UnityAnalyticsPreferencesData DefaultData => new UnityAnalyticsPreferencesData
		{
			IsOptedIn = IsOptedIn.DefaultValue,
			HasDisplayedOptInDialog = HasDisplayedOptInDialog.DefaultValue,
			HasPreviouslyTrackedData = HasPreviouslyTrackedData.DefaultValue
		};

		/// <summary>
		/// The key is the full type name, so renaming or moving the class changes the key.
		/// </summary>
		public string Key => typeof(UnityAnalyticsPreferences).FullName;
	}

	public struct UnityAnalyticsPreferencesData
	{
		public bool IsOptedIn { get; set; }
		public bool HasDisplayedOptInDialog { get; set; }
		public bool HasPreviouslyTrackedData { get; set; }
	}
}
