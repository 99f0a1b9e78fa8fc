/*
 * Holds a response that lists category names as plain strings under the "categories" member.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    [DataContract(Name = "LEGOSetCategoriesResponse")]
    public class LEGOSetCategoriesResponseDTO
    {
        [DataMember(Name = "categories", EmitDefaultValue = true)]
        public List<string> Categories { get; set; }
    }
}
