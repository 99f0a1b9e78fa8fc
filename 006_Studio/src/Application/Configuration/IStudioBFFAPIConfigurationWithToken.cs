/*
 * Extends the BFF API configuration so an access token can be set directly or delivered later
 * through a completion source.
 */
using Cysharp.Threading.Tasks;
using Studio.BFF.API;

namespace Studio.Application.Configuration
{
	public interface IStudioBFFAPIConfigurationWithToken : IStudioBFFAPIConfiguration
	{
		void SetAccessToken ( string accessToken );
		void SetAccessTokenCompletionSource ( UniTaskCompletionSource<string> taskCompletionSource );
	}
}
