/*
 * Wraps the external links for a locale; a null list is left out when serialized.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    [DataContract(Name = "ExternalLinksResponse")]
    public class ExternalLinksResponseDTO
    {
        [DataMember(Name = "links", EmitDefaultValue = false)]
        public List<ExternalLinkDTO> Links { get; set; }
    }
}
