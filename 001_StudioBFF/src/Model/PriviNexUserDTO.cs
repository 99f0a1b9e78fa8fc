using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// The signed-in user as the backend knows it.
    /// </summary>
    [DataContract(Name = "PriviNexUser")]
    public class PriviNexUserDTO
    {
        [DataMember(Name = "userId", EmitDefaultValue = true)]
        public string UserId { get; set; }

        [DataMember(Name = "username", EmitDefaultValue = true)]
        public string Username { get; set; }
    }
}
