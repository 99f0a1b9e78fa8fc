/*
 * Holds one block of a model's description in GalleryModelDetailsDTO, kept in the list's order.
 */
using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// One block of a gallery model's description: "TEXT", "IMAGE" or "VIDEO".
    /// </summary>
    [DataContract(Name = "GalleryContentItem")]
    public class GalleryContentItemDTO
    {
        /// <summary>
        /// ContentType is a plain string, and all four members are always serialized, even when
        /// null.
        /// </summary>
        [DataMember(Name = "contentType", EmitDefaultValue = true)]
        public string ContentType { get; set; }

        [DataMember(Name = "htmlText", EmitDefaultValue = true)]
        public string HtmlText { get; set; }

        [DataMember(Name = "mediaUrl", EmitDefaultValue = true)]
        public string MediaUrl { get; set; }

        [DataMember(Name = "externalLinkUrl", EmitDefaultValue = true)]
        public string ExternalLinkUrl { get; set; }
    }
}
