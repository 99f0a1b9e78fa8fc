using System;
using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// A guest or refreshed token and when it expires (UTC).
    /// </summary>
    [DataContract(Name = "AuthTokenResponse")]
    public class AuthTokenResponseDTO
    {
        [DataMember(Name = "token", EmitDefaultValue = true)]
        public string Token { get; set; }

        [DataMember(Name = "expirationTime", EmitDefaultValue = false)]
        public DateTime ExpirationTime { get; set; }
    }
}
