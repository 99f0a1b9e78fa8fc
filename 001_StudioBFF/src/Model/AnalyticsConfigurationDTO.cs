using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// Whether tracking is on, which events are, the caller's address as the backend saw it, and
    /// the tracker's settings.
    /// </summary>
    [DataContract(Name = "AnalyticsConfiguration")]
    public class AnalyticsConfigurationDTO
    {
        [DataMember(Name = "isEnabled", EmitDefaultValue = true)]
        public bool IsEnabled { get; set; }

        [DataMember(Name = "clientIpAddress", EmitDefaultValue = false)]
        public string ClientIpAddress { get; set; }

        [DataMember(Name = "events", EmitDefaultValue = false)]
        public List<AnalyticsEventConfigurationDTO> Events { get; set; }

        [DataMember(Name = "snowplowTrackerConfiguration", EmitDefaultValue = false)]
        public SnowplowTrackerConfigurationDTO SnowplowTrackerConfiguration { get; set; }

        [DataMember(Name = "legoCompliantTrackingConfiguration", EmitDefaultValue = false)]
        public LEGOCompliantTrackingConfigurationDTO LegoCompliantTrackingConfiguration { get; set; }
    }
}
