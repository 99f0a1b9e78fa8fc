/*
 * Describes one featured item: its texts, its link, its media and how it is displayed. Every
 * member is always serialized.
 */
using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// An item of the home screen's featured section: "IMAGE" or "VIDEO", shown "DEFAULT" or "ONCE".
    /// </summary>
    [DataContract(Name = "FeaturedItem")]
    public class FeaturedItemDTO
    {
        [DataMember(Name = "title", EmitDefaultValue = true)]
        public string Title { get; set; }

        [DataMember(Name = "labelText", EmitDefaultValue = true)]
        public string LabelText { get; set; }

        [DataMember(Name = "buttonText", EmitDefaultValue = true)]
        public string ButtonText { get; set; }

        [DataMember(Name = "linkUrl", EmitDefaultValue = true)]
        public string LinkUrl { get; set; }

        /// <summary>
        /// MediaType and DisplayMode are plain strings, so any value the backend sends
        /// deserializes, and the reader compares the strings itself.
        /// </summary>
        [DataMember(Name = "mediaType", EmitDefaultValue = true)]
        public string MediaType { get; set; }

        [DataMember(Name = "mediaUrl", EmitDefaultValue = true)]
        public string MediaUrl { get; set; }

        /// <summary>
        /// A missing width or height deserializes as 0, so code that sizes the media has to handle
        /// 0.
        /// </summary>
        [DataMember(Name = "mediaWidth", EmitDefaultValue = true)]
        public int MediaWidth { get; set; }

        [DataMember(Name = "mediaHeight", EmitDefaultValue = true)]
        public int MediaHeight { get; set; }

        [DataMember(Name = "displayMode", EmitDefaultValue = true)]
        public string DisplayMode { get; set; }
    }
}
