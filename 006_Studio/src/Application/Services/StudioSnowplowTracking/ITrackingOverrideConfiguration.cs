namespace Studio.Application.Services.StudioSnowplowTracking
{
    /// <summary>
    /// A developer's override of the collector: a local test collector or another endpoint.
    /// </summary>
    public interface ITrackingOverrideConfiguration
    {
        bool Enable { get; }

        bool EnableLocalSnowplowMicroTesting { get; }

        string SnowplowCollectorEndpoint { get; }
    }
}
