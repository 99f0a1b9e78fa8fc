using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// Which outside services the backend currently reaches.
    /// </summary>
    [DataContract(Name = "ThirdPartyServicesStatus")]
    public class ThirdPartyServicesStatusDTO
    {
        [DataMember(Name = "priviNexAvailable", EmitDefaultValue = true)]
        public bool PriviNexAvailable { get; set; }
    }
}
