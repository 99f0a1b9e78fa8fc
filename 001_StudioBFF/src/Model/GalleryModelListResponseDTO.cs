using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// One page of gallery models and the size of the whole list.
    /// </summary>
    [DataContract(Name = "GalleryModelListResponse")]
    public class GalleryModelListResponseDTO
    {
        [DataMember(Name = "totalCount", EmitDefaultValue = true)]
        public int TotalCount { get; set; }

        [DataMember(Name = "models", EmitDefaultValue = true)]
        public List<GalleryModelDTO> Models { get; set; }
    }
}
