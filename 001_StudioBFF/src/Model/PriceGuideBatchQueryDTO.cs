/*
 * Asks for price guides of many coloured items in one body, with one VAT type for the whole batch.
 * The constructor keeps the caller's list reference.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    [DataContract(Name = "PriceGuideBatchQuery")]
    public class PriceGuideBatchQueryDTO
    {
        public PriceGuideBatchQueryDTO(List<ItemIDWithColorDTO> items, VATTypeDTO vatType)
        {
            Items = items;
            VATType = vatType;
        }

        [DataMember(Name = "items", EmitDefaultValue = true)]
        public List<ItemIDWithColorDTO> Items { get; set; }

        [DataMember(Name = "vatType", EmitDefaultValue = true)]
        public VATTypeDTO VATType { get; set; }
    }
}
