namespace Script.Preference
{
    /// <summary>
    /// Value snapshot of the early-access preferences.
    /// </summary>
    public struct EarlyAccessPreferencesData
    {
        public bool ShowFeedbackBanner { get; set; }
    }
}
