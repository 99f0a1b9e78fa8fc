/*
 * Exposes the signed-in user and login with a LEGO access token, plus logout, as implemented by
 * BffAccessTokenService.
 */
using Studio.DataModel.BackendData;
using Cysharp.Threading.Tasks;

namespace Studio.Application.Services
{
    public interface IBffAccessTokenService
    {
        User LoggedInUser { get; }
        bool IsLoggedIn { get; }
        UniTask<LoginResult> LoginWithLEGOAccessTokenAsync(string accessToken);
        UniTask Logout();
    }
}
