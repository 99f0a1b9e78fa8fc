using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// Asks for a new token in place of one that is still valid.
    /// </summary>
    [DataContract(Name = "RefreshTokenRequest")]
    public class RefreshTokenRequestDTO
    {
        public RefreshTokenRequestDTO(string token = default(string))
        {
            Token = token;
        }

        [DataMember(Name = "token", EmitDefaultValue = true)]
        public string Token { get; set; }
    }
}
