using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// Whether the signed-in user likes each of the asked models, in their order.
    /// </summary>
    [DataContract(Name = "GalleryLikedStatusResponse")]
    public class GalleryLikedStatusResponseDTO
    {
        [DataMember(Name = "liked", EmitDefaultValue = true)]
        public List<bool> Liked { get; set; }
    }
}
