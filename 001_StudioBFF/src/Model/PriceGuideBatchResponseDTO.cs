/*
 * Holds the price guide answer as a list of PriceGuideItemDTO records under "items".
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    [DataContract(Name = "PriceGuideBatchResponse")]
    public class PriceGuideBatchResponseDTO
    {
        [DataMember(Name = "items", EmitDefaultValue = true)]
        public List<PriceGuideItemDTO> Items { get; set; }
    }
}
