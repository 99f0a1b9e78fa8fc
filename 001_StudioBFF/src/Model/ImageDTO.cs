/*
 * Wraps a single image address as the "Image" contract's url member.
 */
using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    [DataContract(Name = "Image")]
    public class ImageDTO
    {
        [DataMember(Name = "url", EmitDefaultValue = true)]
        public string Url { get; set; }
    }
}
