/*
 * Carries the settings for a Snowplow tracker: an application namespace and id, and the collector
 * endpoint for unconsented tracking. All three are strings and are written even when null.
 */
using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    [DataContract(Name = "SnowplowTrackerConfiguration")]
    public class SnowplowTrackerConfigurationDTO
    {
        [DataMember(Name = "applicationNamespace", EmitDefaultValue = true)]
        public string ApplicationNamespace { get; set; }

        [DataMember(Name = "applicationId", EmitDefaultValue = true)]
        public string ApplicationId { get; set; }

        [DataMember(Name = "unconsentedTrackingCollectorEndpoint", EmitDefaultValue = true)]
        public string UnconsentedTrackingCollectorEndpoint { get; set; }
    }
}
