/*
 * Holds a batch response: a list of ItemMetaInfoDTO records under the "items" member.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    [DataContract(Name = "ItemMetaInfoBatchResponse")]
    public class ItemMetaInfoBatchResponseDTO
    {
        [DataMember(Name = "items", EmitDefaultValue = true)]
        public List<ItemMetaInfoDTO> Items { get; set; }
    }
}
