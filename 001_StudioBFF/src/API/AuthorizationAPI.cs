/*
 * Creates an anonymous or a logged-in access token, or refreshes one, each with a POST through
 * BFFApiClient.SendAsync. Every call passes authorize as false, so PrepareAuthorizationAsync never
 * runs and no Authorization header is added.
 */
using System.Net.Http;
using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.BFF.Model;
using Studio.Common.Client;

namespace Studio.BFF.API
{
    /// <summary>
    /// IAuthorizationAPI over the backend's auth/token routes; none of them needs a token.
    /// </summary>
    public class AuthorizationAPI : BFFApiClient, IAuthorizationAPI
    {
        /// <summary>
        /// Here the configuration is used only for its BasePath, since no call reads its token.
        /// </summary>
        public AuthorizationAPI(StudioBFFAPIConfigurationWithToken configuration) : base(configuration)
        {
        }

        public UniTask<APIResponse<AuthTokenResponseDTO>> PostCreateAnonymousTokenAsync(CancellationToken cancellationToken = default)
        {
            // Sends no body; the other two calls send their request DTOs as the JSON body.
            return SendAsync<AuthTokenResponseDTO>(HttpMethod.Post, "auth/token/anonymous", null, false, cancellationToken);
        }

        public UniTask<APIResponse<LoggedInAuthTokenResponseDTO>> PostCreateLoggedInTokenAsync(AuthorizationRequestDTO authorizationRequest,
            CancellationToken cancellationToken = default)
        {
            return SendAsync<LoggedInAuthTokenResponseDTO>(HttpMethod.Post, "auth/token/logged-in", authorizationRequest, false, cancellationToken);
        }

        public UniTask<APIResponse<AuthTokenResponseDTO>> PostRefreshTokenAsync(RefreshTokenRequestDTO refreshTokenRequest,
            CancellationToken cancellationToken = default)
        {
            return SendAsync<AuthTokenResponseDTO>(HttpMethod.Post, "auth/token/refresh", refreshTokenRequest, false, cancellationToken);
        }
    }
}
