namespace Studio.Application.Services.StudioSnowplowTracking
{
    /// <summary>
    /// The tracker's namespace and application id, and the collector for events sent without consent.
    /// </summary>
    public class SnowplowTrackerConfiguration
    {
        public SnowplowTrackerConfiguration(string applicationNamespace, string applicationId, string unconsentedTrackingCollectorEndpoint)
        {
            ApplicationNamespace = applicationNamespace;
            ApplicationId = applicationId;
            UnconsentedTrackingCollectorEndpoint = unconsentedTrackingCollectorEndpoint;
        }

        public string ApplicationNamespace { get; }

        public string ApplicationId { get; }

        public string UnconsentedTrackingCollectorEndpoint { get; }
    }
}
