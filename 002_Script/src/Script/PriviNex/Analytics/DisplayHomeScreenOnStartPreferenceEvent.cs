namespace Script.PriviNex.Analytics
{
    /// <summary>
    /// Whether the user lets the home screen open at start.
    /// </summary>
    public class DisplayHomeScreenOnStartPreferenceEvent : IAnalyticsEvent
    {
        private readonly bool _displayHomeScreenOnStart;

        public DisplayHomeScreenOnStartPreferenceEvent(bool displayHomeScreenOnStart)
        {
            _displayHomeScreenOnStart = displayHomeScreenOnStart;
        }

        public string EventName => "DisplayHomeScreenOnStartPreference: " + _displayHomeScreenOnStart;
    }
}
