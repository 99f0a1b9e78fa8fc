using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// A pre-signed storage upload: the form's address and fields, the key the file gets and the
    /// largest size allowed (none when null).
    /// </summary>
    [DataContract(Name = "UploadModelURLResponse")]
    public class UploadModelURLResponseDTO
    {
        [DataMember(Name = "url", EmitDefaultValue = true)]
        public string Url { get; set; }

        [DataMember(Name = "fields", EmitDefaultValue = true)]
        public Dictionary<string, string> Fields { get; set; }

        [DataMember(Name = "fileKey", EmitDefaultValue = true)]
        public string FileKey { get; set; }

        [DataMember(Name = "uploadSizeLimit", EmitDefaultValue = false)]
        public int? UploadSizeLimit { get; set; }
    }
}
