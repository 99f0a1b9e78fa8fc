namespace Script.PriviNex.Analytics
{
    /// <summary>
    /// One usage event for IStudioAnalyticsService.ReportAnalyticsEvent.
    /// </summary>
    public interface IAnalyticsEvent
    {
        /// <summary>
        /// The event's name with its values, as it is reported.
        /// </summary>
        string EventName { get; }
    }
}
