using System;
using System.Linq;
using System.Text;
using System.Runtime.Serialization;
using OpenAPIDateConverter = Studio.Common.Client.OpenAPIDateConverter;

namespace Studio.BFF.Model
{
    /// <summary>
    /// LoggedInAuthTokenResponse
    /// </summary>
    [DataContract(Name = "LoggedInAuthTokenResponse")]
    public class LoggedInAuthTokenResponseDTO
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LoggedInAuthTokenResponseDTO" /> class.
        /// </summary>
        /// <param name="token">token.</param>
        /// <param name="tokenType">tokenType.</param>
        /// <param name="hasPriviNexProfile">hasPriviNexProfile.</param>
        /// <param name="expirationTime">Gets or Sets ExpirationTime.</param>
        /// <param name="user">user.</param>
        public LoggedInAuthTokenResponseDTO(string token = default(string), string tokenType = default(string), bool hasPriviNexProfile = default(bool), DateTime expirationTime = default(DateTime), PriviNexUserDTO user = default(PriviNexUserDTO))
        {
            // All arguments are optional, so a parameterless call leaves Token and TokenType null,
            // HasPriviNexProfile false and ExpirationTime at DateTime.MinValue.
            this.Token = token;
            this.TokenType = tokenType;
            this.HasPriviNexProfile = hasPriviNexProfile;
            this.ExpirationTime = expirationTime;
            this.User = user;
        }

        /// <summary>
        /// Gets or Sets Token
        /// </summary>
        [DataMember(Name = "token", EmitDefaultValue = true)]
        public string Token { get; set; }

        /// <summary>
        /// Gets or Sets TokenType
        /// </summary>
        [DataMember(Name = "tokenType", EmitDefaultValue = true)]
        public string TokenType { get; set; }

        /// <summary>
        /// Gets or Sets HasPriviNexProfile
        /// </summary>
        [DataMember(Name = "hasPriviNexProfile", EmitDefaultValue = true)]
        public bool HasPriviNexProfile { get; set; }

        /// <summary>
        /// Gets or Sets ExpirationTime
        /// </summary>
        [DataMember(Name = "expirationTime", EmitDefaultValue = false)]
        public DateTime ExpirationTime { get; set; }

        /// <summary>
        /// Gets or Sets User
        /// </summary>
        [DataMember(Name = "user", EmitDefaultValue = false)]
        public PriviNexUserDTO User { get; set; }

        /// <summary>
        /// Returns the string presentation of the object
        /// </summary>
        /// <returns>String presentation of the object</returns>
        public override string ToString()
        {
            // The token value is written verbatim into this text, so anything that logs ToString
            // output also records the token.
            var sb = new StringBuilder();
            sb.Append("class LoggedInAuthTokenResponseDTO {\n");
            sb.Append("  Token: ").Append(Token).Append("\n");
            sb.Append("  TokenType: ").Append(TokenType).Append("\n");
            sb.Append("  HasPriviNexProfile: ").Append(HasPriviNexProfile).Append("\n");
            sb.Append("  ExpirationTime: ").Append(ExpirationTime).Append("\n");
            sb.Append("  User: ").Append(User).Append("\n");
            sb.Append("}\n");
            return sb.ToString();
        }
  
        /// <summary>
        /// Returns the JSON string presentation of the object
        /// </summary>
        /// <returns>JSON string presentation of the object</returns>
        public virtual string ToJson()
        {
            // Newtonsoft honours the DataMember names and EmitDefaultValue flags. A null User and
            // an unset ExpirationTime (DateTime.MinValue) are left out, while a null Token or
            // TokenType is still written as null.
            return Newtonsoft.Json.JsonConvert.SerializeObject(this, Newtonsoft.Json.Formatting.Indented);
        }

    }
}
