namespace Script.Preference
{
    /// <summary>
    /// Value snapshot of the home screen preferences.
    /// </summary>
    public struct HomeScreenPreferencesData
    {
        public bool ShowOnStart { get; set; }
        public bool IsFirstLaunch { get; set; }
    }
}
