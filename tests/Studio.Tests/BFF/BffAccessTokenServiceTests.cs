/*
 * Runs the backend token lifecycle end to end. Each test starts a BackendStandIn, sometimes with a
 * short token lifetime, and loads the first scene through HostScene. It then resolves the
 * StudioBFFAPIConfigurationWithToken the container binds and pumps frames until a token is
 * present. WaitForToken and WaitForTokenOtherThan are the two waits every test relies on. SignIn
 * is internal so other test classes can get a signed-in container from a started scene. The
 * backend is started before the scene loads because loading the scene starts fetching the guest
 * token.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Studio.Application.Services;
using Studio.Application.Signals;
using Studio.BFF.API;
using Studio.Tests.IntegrationSDK;
using Xunit;
using Zenject;

namespace Studio.Tests.BFF
{
    /// <summary>
    /// The backend session as the start joins it, against the stand-in backend on the port the
    /// shipped redirect file names.
    /// </summary>
    public class BffAccessTokenServiceTests
    {
        /// <summary>
        /// Pumps frames until PrepareAuthorizationAsync completes, which only happens once a token
        /// is set, and then reads that token. An exception from the preparation propagates out of
        /// this call, which is how WithTheServiceDownAuthorizationFails observes the failure.
        /// </summary>
        private static string WaitForToken(StudioBFFAPIConfigurationWithToken configuration)
        {
            HostScene.RunFramesUntilDone(configuration.PrepareAuthorizationAsync());
            return configuration.AccessToken;
        }

        private static void WaitForTokenOtherThan(StudioBFFAPIConfigurationWithToken configuration, string token)
        {
            // This polls instead of awaiting preparation, because after the first token the
            // configuration already holds a token and preparation would return at once. Requiring
            // a non-null token that differs from the old one detects the replacement and skips the
            // moment when the token is cleared.
            HostScene.RunFramesUntilDone(UniTask.WaitUntil(() => configuration.AccessToken != null && configuration.AccessToken != token));
        }

        [Fact]
        public void AtStartTheProgramGetsAGuestToken()
        {
            using var backend = BackendStandIn.Start();
            var configuration = HostScene.LoadFirstScene(out _).Resolve<StudioBFFAPIConfigurationWithToken>();

            Assert.False(string.IsNullOrEmpty(WaitForToken(configuration)));
        }

        [Fact]
        public void TheTokenIsRefreshedBeforeItExpires()
        {
            // A two-second token lifetime makes the refresh happen while the test is still
            // waiting.
            using var backend = BackendStandIn.Start(TimeSpan.FromSeconds(2));
            var configuration = HostScene.LoadFirstScene(out _).Resolve<StudioBFFAPIConfigurationWithToken>();
            var first = WaitForToken(configuration);

            WaitForTokenOtherThan(configuration, first);

            // Exactly one refresh shows that the second token came from the refresh call and not
            // from a new guest sign-in.
            Assert.Equal(1, backend.RefreshCount);
        }

        [Fact]
        public void ARefusedRefreshFetchesANewGuestToken()
        {
            // There is no using here, because this backend is disposed by hand mid-test so the
            // refresh reaches a backend that never issued the first token.
            var backend = BackendStandIn.Start(TimeSpan.FromSeconds(2));
            var configuration = HostScene.LoadFirstScene(out _).Resolve<StudioBFFAPIConfigurationWithToken>();
            var first = WaitForToken(configuration);
            backend.Dispose();
            // The restart reuses BackendStandIn.Port so the address the program already uses stays
            // valid.
            using var restarted = BackendStandIn.Start(TimeSpan.FromSeconds(30), BackendStandIn.Port);

            WaitForTokenOtherThan(configuration, first);

            // No refresh is counted on the restarted backend, so the new token is not the result
            // of a successful refresh there.
            Assert.Equal(0, restarted.RefreshCount);
        }

        [Fact]
        public void WithTheServiceDownAuthorizationFails()
        {
            // Only the port is read; no backend is started, so nothing answers the token request.
            _ = BackendStandIn.Port;
            var configuration = HostScene.LoadFirstScene(out _).Resolve<StudioBFFAPIConfigurationWithToken>();

            Assert.Throws<Studio.Common.Client.ConnectionException>(() => WaitForToken(configuration));
        }
    
        /// <summary>
        /// Issues tokens for the given user with a 3600 lifetime and takes the "access_token" field
        /// from the JSON. It hands that token to the token service and pumps frames until the login
        /// finishes. Reading Result does not block, because the frames have already run the task to
        /// completion.
        /// </summary>
        internal static LoginResult SignIn(DiContainer container, string username)
        {
            var accessToken = (string)JObject.Parse(SignInStandIn.Server.IssueTokens(username, 3600))["access_token"];
            var login = container.Resolve<IBffAccessTokenService>().LoginWithLEGOAccessTokenAsync(accessToken);
            HostScene.RunFramesUntilDone(login);
            return login.AsTask().Result;
        }

        [Fact]
        public void SigningInSwapsTheGuestTokenAndSigningOutGetsANewOne()
        {
            using var backend = BackendStandIn.Start();
            var container = HostScene.LoadFirstScene(out _);
            var configuration = container.Resolve<StudioBFFAPIConfigurationWithToken>();
            var guest = WaitForToken(configuration);
            var signals = new List<LoginStateChangedSignal>();
            // The subscription starts after the guest token, so only the sign-in and sign-out
            // changes are recorded.
            container.Resolve<SignalBus>().Subscribe<LoginStateChangedSignal>(signals.Add);

            var result = SignIn(container, "testbuilder");
            var signedIn = configuration.AccessToken;
            HostScene.RunFramesUntilDone(container.Resolve<IBffAccessTokenService>().Logout());

            Assert.Equal(LoginStatus.Success, result.Status);
            Assert.Equal("1001", result.User.UserId);
            Assert.NotEqual(guest, signedIn);
            // After Logout a new guest token arrives, and it must differ from the signed-in one.
            Assert.NotEqual(signedIn, WaitForToken(configuration));
            // The signals arrive in order: the signed-in user first, then null for the sign-out.
            Assert.Equal(new[] { result.User, null }, signals.ConvertAll(s => s.LoggedInUser));
        }

        [Fact]
        public void AnAccountWithoutAProfileIsNotLinked()
        {
            using var backend = BackendStandIn.Start();
            var container = HostScene.LoadFirstScene(out _);
            var guest = WaitForToken(container.Resolve<StudioBFFAPIConfigurationWithToken>());

            // The "youngbuilder" account has no profile on the backend, so the login reports
            // AccountNotLinked.
            Assert.Equal(LoginStatus.AccountNotLinked, SignIn(container, "youngbuilder").Status);
            Assert.False(container.Resolve<IBffAccessTokenService>().IsLoggedIn);
            // The failed link leaves the guest token in place.
            Assert.Equal(guest, container.Resolve<StudioBFFAPIConfigurationWithToken>().AccessToken);
        }
    }
}
