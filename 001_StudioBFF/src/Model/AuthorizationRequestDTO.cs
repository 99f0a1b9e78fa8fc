using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// Asks for a signed-in token in exchange for a LEGO ID access token.
    /// </summary>
    [DataContract(Name = "AuthorizationRequest")]
    public class AuthorizationRequestDTO
    {
        public AuthorizationRequestDTO(string accessToken = default(string))
        {
            AccessToken = accessToken;
        }

        [DataMember(Name = "accessToken", EmitDefaultValue = true)]
        public string AccessToken { get; set; }
    }
}
