using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// The address a model's file is downloaded from.
    /// </summary>
    [DataContract(Name = "DownloadURLResponse")]
    public class DownloadURLResponseDTO
    {
        [DataMember(Name = "url", EmitDefaultValue = true)]
        public string Url { get; set; }
    }
}
