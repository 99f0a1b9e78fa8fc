/*
 * Holds one SimilarItemsDTO record per item of the batch, under the "items" member.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    [DataContract(Name = "SimilarItemsBatchResponse")]
    public class SimilarItemsBatchResponseDTO
    {
        [DataMember(Name = "items", EmitDefaultValue = true)]
        public List<SimilarItemsDTO> Items { get; set; }
    }
}
