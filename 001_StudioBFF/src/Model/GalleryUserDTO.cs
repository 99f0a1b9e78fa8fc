/*
 * Carries one user's id, name and avatar link as the "GalleryUser" contract. Because
 * EmitDefaultValue is true, a null member is still written rather than left out.
 */
using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// A gallery model's creator.
    /// </summary>
    [DataContract(Name = "GalleryUser")]
    public class GalleryUserDTO
    {
        [DataMember(Name = "userId", EmitDefaultValue = true)]
        public string UserId { get; set; }

        [DataMember(Name = "username", EmitDefaultValue = true)]
        public string Username { get; set; }

        [DataMember(Name = "avatarUrl", EmitDefaultValue = true)]
        public string AvatarUrl { get; set; }
    }
}
