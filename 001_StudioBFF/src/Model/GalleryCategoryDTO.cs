using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// A gallery category; activities are the changing ones beside the main categories.
    /// </summary>
    [DataContract(Name = "GalleryCategory")]
    public class GalleryCategoryDTO
    {
        [DataMember(Name = "name", EmitDefaultValue = true)]
        public string Name { get; set; }

        [DataMember(Name = "isActivity", EmitDefaultValue = true)]
        public bool IsActivity { get; set; }
    }
}
