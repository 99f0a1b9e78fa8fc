/*
 * Holds the reply of GetGalleryModelDetailsAsync. It has no id or name of its own, so the model it
 * belongs to is known only from the modelId passed in the request.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// What a gallery model's details page adds to its list entry.
    /// </summary>
    [DataContract(Name = "GalleryModelDetails")]
    public class GalleryModelDetailsDTO
    {
        [DataMember(Name = "partCount", EmitDefaultValue = true)]
        public int PartCount { get; set; }

        [DataMember(Name = "lotCount", EmitDefaultValue = true)]
        public int LotCount { get; set; }

        [DataMember(Name = "colorCount", EmitDefaultValue = true)]
        public int ColorCount { get; set; }

        [DataMember(Name = "hasCustomParts", EmitDefaultValue = true)]
        public bool HasCustomParts { get; set; }

        /// <summary>
        /// Both lists are always serialized, even when null. Description holds the content blocks
        /// in the order the reply gives them.
        /// </summary>
        [DataMember(Name = "imageUrls", EmitDefaultValue = true)]
        public List<string> ImageUrls { get; set; }

        [DataMember(Name = "description", EmitDefaultValue = true)]
        public List<GalleryContentItemDTO> Description { get; set; }
    }
}
