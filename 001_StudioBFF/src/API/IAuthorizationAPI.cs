using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.BFF.Model;
using Studio.Common.Client;

namespace Studio.BFF.API
{
    /// <summary>
    /// The backend's tokens: guest, signed in (from a LEGO ID access token) and refreshed.
    /// </summary>
    public interface IAuthorizationAPI
    {
        UniTask<APIResponse<AuthTokenResponseDTO>> PostCreateAnonymousTokenAsync(CancellationToken cancellationToken = default);

        UniTask<APIResponse<LoggedInAuthTokenResponseDTO>> PostCreateLoggedInTokenAsync(AuthorizationRequestDTO authorizationRequest,
            CancellationToken cancellationToken = default);

        UniTask<APIResponse<AuthTokenResponseDTO>> PostRefreshTokenAsync(RefreshTokenRequestDTO refreshTokenRequest,
            CancellationToken cancellationToken = default);
    }
}
