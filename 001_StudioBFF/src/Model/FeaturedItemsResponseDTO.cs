/*
 * Wraps the featured items. Unlike the other list replies, Items is serialized even when null.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// The featured items.
    /// </summary>
    [DataContract(Name = "FeaturedItemsResponse")]
    public class FeaturedItemsResponseDTO
    {
        [DataMember(Name = "items", EmitDefaultValue = true)]
        public List<FeaturedItemDTO> Items { get; set; }
    }
}
