using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// One link: Text is the key path (an ExternalLinkKeyEnum description), Href the address.
    /// </summary>
    [DataContract(Name = "ExternalLink")]
    public class ExternalLinkDTO
    {
        [DataMember(Name = "text", EmitDefaultValue = true)]
        public string Text { get; set; }

        [DataMember(Name = "href", EmitDefaultValue = true)]
        public string Href { get; set; }
    }
}
