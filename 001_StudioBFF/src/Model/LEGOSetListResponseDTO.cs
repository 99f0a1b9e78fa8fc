/*
 * Carries a result of ILEGOSetsAPI's list calls; serializers map each property by its DataMember
 * name.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// One page of a set list and the number of sets on all pages.
    /// </summary>
    [DataContract(Name = "LEGOSetListResponse")]
    public class LEGOSetListResponseDTO
    {
        /// <summary>
        /// Every argument is optional: with none, TotalCount and Page are 0 (pages count from 1)
        /// and Sets stays null.
        /// </summary>
        public LEGOSetListResponseDTO(int totalCount = default(int), int page = default(int), List<LEGOSetInfoDTO> sets = default(List<LEGOSetInfoDTO>))
        {
            TotalCount = totalCount;
            Page = page;
            Sets = sets;
        }

        [DataMember(Name = "totalCount", EmitDefaultValue = true)]
        public int TotalCount { get; set; }

        [DataMember(Name = "page", EmitDefaultValue = true)]
        public int Page { get; set; }

        /// <summary>
        /// Null unless given, so check it before counting or iterating.
        /// </summary>
        [DataMember(Name = "sets", EmitDefaultValue = true)]
        public List<LEGOSetInfoDTO> Sets { get; set; }
    }
}
