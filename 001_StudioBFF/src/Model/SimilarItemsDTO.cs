/*
 * Answers a similar-items lookup for one item, keyed by type and number, with four separate lists
 * of SimilarItemEntryDTO. Each list is written as null when unset, so a reader must handle a null
 * list as well as an empty one.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// One asked-for item and the items like it, in four kinds of likeness.
    /// </summary>
    [DataContract(Name = "SimilarItems")]
    public class SimilarItemsDTO
    {
        /// <summary>
        /// Together with ItemNumber, this identifies which asked-for item the four lists belong to
        /// within a batch response.
        /// </summary>
        [DataMember(Name = "itemType", EmitDefaultValue = true)]
        public ItemTypeDTO ItemType { get; set; }

        [DataMember(Name = "itemNumber", EmitDefaultValue = true)]
        public string ItemNumber { get; set; }

        [DataMember(Name = "similarPartsWithSimilarMolds", EmitDefaultValue = true)]
        public List<SimilarItemEntryDTO> SimilarPartsWithSimilarMolds { get; set; }

        [DataMember(Name = "similarPartsWithDifferentMolds", EmitDefaultValue = true)]
        public List<SimilarItemEntryDTO> SimilarPartsWithDifferentMolds { get; set; }

        [DataMember(Name = "similarAssembliesWithDifferentColors", EmitDefaultValue = true)]
        public List<SimilarItemEntryDTO> SimilarAssembliesWithDifferentColors { get; set; }

        [DataMember(Name = "sameItemsWithSimilarPatterns", EmitDefaultValue = true)]
        public List<SimilarItemEntryDTO> SameItemsWithSimilarPatterns { get; set; }
    }
}
