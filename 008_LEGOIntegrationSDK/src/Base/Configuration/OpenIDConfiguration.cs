/*
 * Models an OpenID Connect discovery document that ConfigurationManager deserializes from JSON.
 * The JsonProperty attributes map the document's snake_case field names onto these properties, and
 * each value can be set only while deserializing. Absent fields leave their property null.
 */
using Newtonsoft.Json;
using System;

namespace LEGO.IntegrationSDK.Base.Configuration
{
    public class OpenIDConfiguration : GenericConfiguration
    {
        /// <summary>
        /// This property has no JsonProperty attribute, so Json.NET's default case-insensitive name
        /// match binds the issuer field.
        /// </summary>
        public virtual Uri Issuer { get; private set; }

        /// <summary>
        /// ConfigurationManager calls ToString on this to get the address for the JWKS download. It
        /// stays null if the document has no jwks_uri.
        /// </summary>
        [JsonProperty("jwks_uri")]
        public virtual Uri JWKSEndpoint { get; private set; }

        [JsonProperty("authorization_endpoint")]
        public virtual Uri AuthorizationEndpoint { get; private set; }

        [JsonProperty("token_endpoint")]
        public virtual Uri TokenEndpoint { get; private set; }

        [JsonProperty("userinfo_endpoint")]
        public virtual Uri UserInfoEndpoint { get; private set; }

        [JsonProperty("end_session_endpoint")] 
        public virtual Uri EndSessionEndpoint { get; private set; }

        [JsonProperty("check_session_iframe")]
        public virtual Uri CheckSessionIframe { get; private set; }

        [JsonProperty("revocation_endpoint")]
        public virtual Uri RevocationEndpoint { get; private set; }

        [JsonProperty("introspection_endpoint")]
        public virtual Uri IntrospectionEndpoint { get; private set; }

        /// <summary>
        /// The string arrays keep the listed values in the order sent, and a missing list stays
        /// null.
        /// </summary>
        [JsonProperty("scopes_supported")]
        public virtual string[] ScopesSupported { get; private set; }

        [JsonProperty("claims_supported")]
        public virtual string[] ClaimsSupported { get; private set; }

        [JsonProperty("grant_types_supported")]
        public virtual string[] GrantTypesSupported { get; private set; }

        [JsonProperty("response_types_supported")]
        public virtual string[] ResponseTypesSupported { get; private set; }

        [JsonProperty("response_modes_supported")]
        public virtual string[] ResponseModesSupported { get; private set; }

        [JsonProperty("token_endpoint_auth_methods_supported")]
        public virtual string[] TokenEndpointAuthMethodsSupported { get; private set; }

        [JsonProperty("subject_types_supported")]
        public virtual string[] SubjectTypesSupported { get; private set; }

        [JsonProperty("id_token_signing_alg_values_supported")]
        public virtual string[] IDTokenSigningAlgValuesSupported { get; private set; }

        [JsonProperty("code_challenge_methods_supported")]
        public virtual string[] CodeChallengeMethodsSupported { get; private set; }

        /// <summary>
        /// Like the other endpoints, a missing field leaves this null rather than failing
        /// deserialization.
        /// </summary>
        [JsonProperty("device_authorization_endpoint")]
        public virtual Uri DeviceAuthorizationEndpoint { get; private set; }
    }
}
