/*
 * Plain config record for a user id, a keep-logged-in flag and a Build Together port. Both
 * constructors default these to an empty string, false and 6190.
 */
namespace Script.Preference.PriviNexConfig
{
	public class PriviNexConfigData
	{
		public string UserId = "";
		public bool KeepLoggedIn = false;
		public int LastUsedPortNumberForBuildTogether = 6190;

		public PriviNexConfigData() { }

		public PriviNexConfigData(string userId = "",
			bool keepLoggedIn = false,
			int lastUsedPortNumberForBuildTogether = 6190)
		{
			UserId = userId;
			KeepLoggedIn = keepLoggedIn;
			LastUsedPortNumberForBuildTogether = lastUsedPortNumberForBuildTogether;
		}
	}
}
