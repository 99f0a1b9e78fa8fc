/*
 * Wraps one string preference asset that holds a stored user id. Its Data and DefaultData convert
 * that value to and from a snapshot struct, and the class's full type name serves as the key.
 */
using Studio.PreferencesFramework;
using UnityEngine;

namespace Script.Preference
{
	[CreateAssetMenu(fileName = "StoredUserInfoPreference", menuName = "Preferences/StoredUserInfoPreference")]
	public class StoredUserInfoPreference : ScriptableObject, IStoredUserInfoPreference
	{
		[SerializeField]
		[Infohazard.Core.Expandable(false, "Data/Preferences/StoredUserPreference", true, false, typeof(IPreference<string>))]
		private ScriptableObject _id;

		public StoredUserInfoPreferenceData Data
		{
			get
			{
				return new StoredUserInfoPreferenceData
				{
					Id = Id.Value,
				};
			}
			set
			{
				Id.Value = value.Id;
			}
		}

		/// <summary>
		/// Builds a new random GUID on every read, so two reads return different ids.
		/// </summary>
		public StoredUserInfoPreferenceData DefaultData => new StoredUserInfoPreferenceData
		{
			Id = System.Guid.NewGuid().ToString()
		};

		public string Key => typeof(StoredUserInfoPreference).FullName;

		/// <summary>
		/// Casts the serialized asset on each access, and throws if the assigned asset is not an
		/// IPreference&lt;string&gt;.
		/// </summary>
		public IPreference<string> Id => (IPreference<string>)_id;
	}

	public struct StoredUserInfoPreferenceData
	{
		public string Id { get; set; }
	}
}
