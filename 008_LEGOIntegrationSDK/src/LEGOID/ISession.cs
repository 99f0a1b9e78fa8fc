/*
 * Authenticated session state: set and save authentication data, refresh or clear it, check
 * whether it is active, and read the access token, refresh token and consents.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using LEGO.IntegrationSDK.Base.Networking;
using LEGO.IntegrationSDK.LEGOID.Models;

namespace LEGO.IntegrationSDK.LEGOID
{
    public interface ISession
    {
        void InitializeSession();

        Task<HttpResponse> Refresh();

        bool HasActiveSession();

        void Clear();

        void SetAuthData(AuthenticationModel authenticationModel);

        void SaveAuthData();

        string AccessToken { get; }

        string RefreshToken { get; }

        List<string> Consents { get; }
        
        bool IsTokenSaved { get; }
    }
}
