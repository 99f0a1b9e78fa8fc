/*
 * Holds the reply to a model upload: the editModelURL string for editing it.
 */
using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    [DataContract(Name = "UploadModelResponse")]
    public class UploadModelResponseDTO
    {
        [DataMember(Name = "editModelURL", EmitDefaultValue = true)]
        public string EditModelURL { get; set; }
    }
}
