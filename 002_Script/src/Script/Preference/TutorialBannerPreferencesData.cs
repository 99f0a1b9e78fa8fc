/*
 * Value-type snapshot of whether the tutorial banner is shown; equality and the hash code depend
 * only on ShowBanner.
 */
namespace Script.Preference
{

	public struct TutorialBannerPreferencesData
	{
		public bool ShowBanner { get; set; }

		public bool Equals(TutorialBannerPreferencesData other)
		{
			return ShowBanner == other.ShowBanner;
		}

		public override bool Equals(object obj)
		{
			// Null and other types compare unequal.
			if (obj is TutorialBannerPreferencesData result)
			{
				return Equals(result);
			}
			return false;
		}

		public override int GetHashCode()
		{
			return ShowBanner.GetHashCode();
		}
	}
}
