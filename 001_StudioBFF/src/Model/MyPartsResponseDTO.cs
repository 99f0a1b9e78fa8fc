/*
 * Wraps that list as an "items" array of MyPartsItemDTO records, which is written as null when
 * unset.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// The signed-in user's parts.
    /// </summary>
    [DataContract(Name = "MyPartsResponse")]
    public class MyPartsResponseDTO
    {
        [DataMember(Name = "items", EmitDefaultValue = true)]
        public List<MyPartsItemDTO> Items { get; set; }
    }
}
