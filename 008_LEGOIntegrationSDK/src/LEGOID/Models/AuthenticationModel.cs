/*
 * Maps the snake_case fields of an OAuth-style token response onto properties for Json.NET;
 * ExpiresIn holds the expires_in number as received.
 */
using Newtonsoft.Json;

namespace LEGO.IntegrationSDK.LEGOID.Models
{
	public class AuthenticationModel
	{
		[JsonProperty("id_token")]
		public string IDToken { get; set; }

		[JsonProperty("access_token")]
		public string AccessToken { get; set; }

		[JsonProperty("refresh_token")]
		public string RefreshToken { get; set; }

		[JsonProperty("expires_in")]
		public int ExpiresIn { get; set; }

		[JsonProperty("token_type")]
		public string TokenType { get; set; }
	}
}
