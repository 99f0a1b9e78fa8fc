/*
 * Batches item ids into one "ItemIDsBatchQuery" body. The constructor stores the caller's list
 * reference, so later changes to that list show in the query.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    [DataContract(Name = "ItemIDsBatchQuery")]
    public class ItemIDsBatchQueryDTO
    {
        public ItemIDsBatchQueryDTO(List<ItemIDDTO> items)
        {
            Items = items;
        }

        [DataMember(Name = "items", EmitDefaultValue = true)]
        public List<ItemIDDTO> Items { get; set; }
    }
}
