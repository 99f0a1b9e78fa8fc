/*
 * Holds the reply of GetGalleryCategoriesAsync. Categories is serialized even when null, unlike
 * the notification and link lists.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// The gallery categories.
    /// </summary>
    [DataContract(Name = "GalleryCategoriesResponse")]
    public class GalleryCategoriesResponseDTO
    {
        [DataMember(Name = "categories", EmitDefaultValue = true)]
        public List<GalleryCategoryDTO> Categories { get; set; }
    }
}
