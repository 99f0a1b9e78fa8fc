namespace Script.PriviNex.Analytics
{
    /// <summary>
    /// The origin indicator was turned on or off in the preferences.
    /// </summary>
    public class ToggleOriginIndicatorAnalyticsEvent : IAnalyticsEvent
    {
        private readonly bool _isShown;

        public ToggleOriginIndicatorAnalyticsEvent(bool isShown)
        {
            _isShown = isShown;
        }

        public string EventName => "ToggleOriginIndicator: " + (_isShown ? "On" : "Off");
    }
}
