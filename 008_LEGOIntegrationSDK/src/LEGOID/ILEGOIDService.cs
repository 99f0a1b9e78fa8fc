/*
 * Account-level service exposing authentication state and change events. It provides registration,
 * login, upgrade, profile editing, security and deletion pages, guest accounts, device-flow login
 * and logout, and most of these return an HttpResponse.
 */
using LEGO.IntegrationSDK.Base.Networking;
using LEGO.IntegrationSDK.LEGOID.Models;
using System;
using System.Threading.Tasks;

namespace LEGO.IntegrationSDK.LEGOID
{
    public interface ILEGOIDService
    {
        void InitializeService();

        Boolean IsAuthenticated { get; }

        event Action OnInitialized;

        event Action OnAuthenticationChanged;

        event Action OnAccountDeleted;

        /// <summary>
        /// Timeouts are in seconds. Login defaults to 100 and the other flows default to 300.
        /// </summary>
        Task<HttpResponse> Register(bool adult, bool useTimeout = true, int timeoutInSeconds = 300, bool hideExternalLogin = false);

        Task<HttpResponse> Login(bool adult, bool useTimeout = true, int timeoutInSeconds = 100, bool hideExternalLogin = false);

        Task<HttpResponse> RegisterPlayAccount(bool useTimeout = true, int timeoutInSeconds = 300);

        Task<HttpResponse> InitiateVPC();

        Task<HttpResponse> InitiateVPCAsyncFlow();

        /// <summary>
        /// Unlike the other flows this is synchronous, and it takes an AuthenticationModel produced
        /// by a device flow.
        /// </summary>
        void LoginFromDeviceFlow(AuthenticationModel data);

        Task Logout();

        Task<HttpResponse> Upgrade(bool adult, bool useTimeout = true, int timeoutInSeconds = 300);

        Task<HttpResponse> EditProfile(bool useTimeout = true, int timeoutInSeconds = 300);

        Task<HttpResponse> OpenProfileSecurity(bool useTimeout = true, int timeoutInSeconds = 300);

        Task<HttpResponse> OpenAccountDeletion(bool useTimeout = true, int timeoutInSeconds = 300);

        Task<bool> CreateGuestAccount();

        Task<bool> IsAccountDeleted();
    }
}
