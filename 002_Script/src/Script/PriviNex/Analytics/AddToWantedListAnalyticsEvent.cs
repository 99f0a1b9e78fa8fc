namespace Script.PriviNex.Analytics
{
    /// <summary>
    /// A wanted list upload was tried, and whether it succeeded.
    /// </summary>
    public class AddToWantedListAnalyticsEvent : IAnalyticsEvent
    {
        private readonly bool _success;
        private readonly AddToWantedListMode _mode;

        public AddToWantedListAnalyticsEvent(bool success, AddToWantedListMode mode)
        {
            _success = success;
            _mode = mode;
        }

        public string EventName => $"AddToWantedList: {_mode} {(_success ? "succeeded" : "failed")}";
    }
}
