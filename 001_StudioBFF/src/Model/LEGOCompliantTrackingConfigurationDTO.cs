/*
 * Carries a tracking configuration of a single string, the allowedCountriesEndpoint address, which
 * is written even when null.
 */
using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    [DataContract(Name = "LEGOCompliantTrackingConfiguration")]
    public class LEGOCompliantTrackingConfigurationDTO
    {
        [DataMember(Name = "allowedCountriesEndpoint", EmitDefaultValue = true)]
        public string AllowedCountriesEndpoint { get; set; }
    }
}
