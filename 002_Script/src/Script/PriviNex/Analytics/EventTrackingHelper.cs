namespace Script.PriviNex.Analytics
{
    /// <summary>
    /// Reports usage events from code that is not injected, through the program's analytics service.
    /// </summary>
    public class EventTrackingHelper
    {
        public static EventTrackingHelper Instance { get; private set; }

        private readonly IStudioAnalyticsService _analyticsService;

        public EventTrackingHelper(IStudioAnalyticsService analyticsService)
        {
            _analyticsService = analyticsService;
            Instance = this;
        }

        public void ReportAnalyticsEvent(IAnalyticsEvent analyticsEvent)
        {
            _analyticsService.ReportAnalyticsEvent(analyticsEvent);
        }
    }
}
