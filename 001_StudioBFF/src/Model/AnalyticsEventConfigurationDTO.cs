/*
 * Names one analytics event and whether it is on; a missing isEnabled deserializes as false.
 */
using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    [DataContract(Name = "AnalyticsEventConfiguration")]
    public class AnalyticsEventConfigurationDTO
    {
        [DataMember(Name = "name", EmitDefaultValue = true)]
        public string Name { get; set; }

        [DataMember(Name = "isEnabled", EmitDefaultValue = true)]
        public bool IsEnabled { get; set; }
    }
}
