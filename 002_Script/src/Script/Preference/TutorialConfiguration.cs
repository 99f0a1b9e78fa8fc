/*
 * Records whether the snail tutorial has been completed. TutorialState wraps one bool preference
 * asset, and its Data and DefaultData copy that value into and out of TutorialConfigurationData.
 * That struct compares by value.
 */
using Infohazard.Core;
using Studio.PreferencesFramework;
using UnityEngine;

namespace Script.Preference
{
	public struct TutorialConfigurationData
	{
		public bool CompletedSnailTutorial { get; set; }

		public bool Equals(TutorialConfigurationData other)
		{
			return CompletedSnailTutorial == other.CompletedSnailTutorial;
		}

		public override bool Equals(object obj)
		{
			if (obj is TutorialConfigurationData result)
			{
				return Equals(result);
			}
			return false;
		}

		public override int GetHashCode()
		{
			return CompletedSnailTutorial.GetHashCode();
		}
	}

	[CreateAssetMenu(fileName = "TutorialConfiguration", menuName = "Preferences/TutorialConfiguration")]
	public class TutorialState : ScriptableObject, ITutorialState
	{
		private const string k_AssetSaveLocation = "Data/Preferences/TutorialConfiguration";

		[SerializeField]
		[Expandable(false, k_AssetSaveLocation, true, false, typeof(IPreference<bool>))]
		private ScriptableObject _completedSnailTutorial;

		/// <summary>
		/// Casts the serialized asset on each access, and throws if the asset is not an
		/// IPreference&lt;bool&gt;.
		/// </summary>
		public IPreference<bool> CompletedSnailTutorial => (IPreference<bool>)_completedSnailTutorial;

		public TutorialConfigurationData Data
		{
			get { return new TutorialConfigurationData() { CompletedSnailTutorial = CompletedSnailTutorial.Value}; }
			set { CompletedSnailTutorial.Value = value.CompletedSnailTutorial; }
		}

		/// <summary>
		/// Takes the preference asset's own default, not the struct's false.
		/// </summary>
		public TutorialConfigurationData DefaultData => new TutorialConfigurationData() { CompletedSnailTutorial = CompletedSnailTutorial.DefaultValue };

		/// <summary>
		/// The key is the class's full name, "Script.Preference.TutorialState", not the asset's
		/// file or menu name.
		/// </summary>
		public string Key => typeof(TutorialState).FullName;
	}
}
