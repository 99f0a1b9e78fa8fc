/*
 * Authentication source for HTTP calls. It reports the current level as an int and returns a
 * key-value pair for each Uri, of the same shape IRequest.AddAuthorizationHeader accepts. It also
 * refreshes the session, checks tokens and raises an event when a request is unauthorized.
 */
using LEGO.IntegrationSDK.Base.Networking;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using LEGO.IntegrationSDK.LEGOID.Profile;

namespace LEGO.IntegrationSDK.LEGOID
{
    public delegate void UnauthorizedReceivedEventHandler();

    public interface IAuthenticationProvider
    {
        void Initialize();

        int AuthorizationLevel { get; }

        void UpdateAuthentication(IUserProfile userProfile);

        KeyValuePair<string, string> GetAuthenticationToken(Uri uri);

        Task<HttpResponse> RefreshSession();

        Boolean IsTokenExpired();

        event UnauthorizedReceivedEventHandler ReceivedUnauthorized;
        Boolean HasTokens();
    }
}
