/*
 * Holds one entry of a SimilarItemsDTO list: its item number and display name.
 */
using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    [DataContract(Name = "SimilarItemEntry")]
    public class SimilarItemEntryDTO
    {
        [DataMember(Name = "itemNumber", EmitDefaultValue = true)]
        public string ItemNumber { get; set; }

        [DataMember(Name = "name", EmitDefaultValue = true)]
        public string Name { get; set; }
    }
}
