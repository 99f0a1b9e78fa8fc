/*
 * Holds the tracker settings as a read-only object. The constructor stores its five arguments as
 * given, without checking or changing them. Every property is get-only, so the values cannot
 * change after construction and one instance can be handed to any code that reads an
 * IConfiguration.
 */
using Studio.Snowplow.Tracking;

namespace Studio.Application.Services.StudioSnowplowTracking
{
    /// <summary>
    /// The program's tracker settings: namespace, application id, environment and collector.
    /// </summary>
    public class StudioTrackingConfiguration : IConfiguration
    {
        public StudioTrackingConfiguration(string applicationNamespace, string applicationId, Environment environment,
            string collectorEndpoint, string allowedCountriesEndpoint)
        {
            Namespace = applicationNamespace;
            AppId = applicationId;
            Environment = environment;
            CollectorEndpoint = collectorEndpoint;
            AllowedCountriesEndpoint = allowedCountriesEndpoint;
        }

        public string Namespace { get; }

        public string AppId { get; }

        public Environment Environment { get; }

        public string CollectorEndpoint { get; }

        public string AllowedCountriesEndpoint { get; }
    }
}
