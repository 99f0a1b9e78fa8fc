using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    [DataContract(Name = "UploadWantedListResponse")]
    public class UploadWantedListResponseDTO
    {
        /// <summary>
        /// The page where the user finishes adding the uploaded list.
        /// </summary>
        [DataMember(Name = "completeUploadUrl", EmitDefaultValue = true)]
        public string CompleteUploadUrl { get; set; }
    }
}
