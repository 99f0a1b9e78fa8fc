using System;
using System.Net.Http;
using System.Threading.Tasks;
using LEGO.IntegrationSDK;
using LEGO.IntegrationSDK.Base.Setup;
using LEGO.IntegrationSDK.LEGOID;
using LEGO.IntegrationSDK.LEGOID.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Studio.Tests.IntegrationSDK
{
    public class LEGOIDServiceTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test and disposes it afterwards, so LEGORoot is torn
        /// down before the next test starts.
        /// </summary>
        public void Dispose() => SignInStandIn.Run(LEGORoot.Cleanup());

        [Fact]
        public void SignInFromTheStartDownloadsTheProfileAndLogoutClearsIt()
        {
            var legoId = SignInStandIn.StartProgram().Resolve<ILEGOIDService>();

            // The last argument is the wait for the browser to return; the timeout test shortens
            // it to 1.
            var response = SignInStandIn.Run(legoId.Login(true, true, 30));

            Assert.Equal(200, response.StatusCode);
            Assert.True(legoId.IsAuthenticated);
            // The first test checks these values after a full sign-in; the guest test expects
            // authorization level 10 instead of 20.
            Assert.Equal("TestBuilder", LEGORoot.profileService.UserProfile.DisplayName);
            Assert.Equal(16, LEGORoot.profileService.UserProfile.Avatar.width);
            Assert.Equal(20, LEGORoot.authenticationProvider.AuthorizationLevel);
            // The provider's token is the session's access token with a "Bearer " prefix, as an
            // HTTP Authorization header carries it.
            Assert.Equal("Bearer " + LEGORoot.session.AccessToken, LEGORoot.authenticationProvider.GetAuthenticationToken(null).Value);
            Assert.False(LEGORoot.authenticationProvider.IsTokenExpired());

            SignInStandIn.Run(legoId.Logout());

            Assert.False(legoId.IsAuthenticated);
            Assert.Null(LEGORoot.session.AccessToken);
        }

        [Fact]
        public void SavedExpiredTokensAreRestoredAndRefreshedAtStart()
        {
            SignInStandIn.StartProgram();
            var expired = JsonConvert.DeserializeObject<AuthenticationModel>(SignInStandIn.Server.IssueTokens("testbuilder", -60));
            LEGORoot.session.SetAuthData(expired);
            LEGORoot.session.SaveAuthData();
            // The saved file is read before Cleanup and written back after it, so Initialize finds
            // the expired tokens as a later start would.
            var storageFile = System.IO.File.ReadAllText(UnityEngine.Application.persistentDataPath + "/SettingsStorage.json");

            SignInStandIn.Run(LEGORoot.Cleanup());
            System.IO.File.WriteAllText(UnityEngine.Application.persistentDataPath + "/SettingsStorage.json", storageFile);
            LEGORoot.Initialize();
            // Initialize restores and refreshes in the background, so the test waits until the
            // service reports a sign-in.
            SignInStandIn.WaitFor(() => LEGORoot.legoIdService.IsAuthenticated);

            // A different access token shows that a refresh ran, rather than the expired token
            // being reused.
            Assert.NotEqual(expired.AccessToken, LEGORoot.session.AccessToken);
            Assert.False(LEGORoot.authenticationProvider.IsTokenExpired());
            Assert.True(LEGORoot.session.IsTokenSaved);
        }

        [Fact]
        public void RefusedRefreshClearsTheSessionAndReportsUnauthorized()
        {
            SignInStandIn.StartProgram();
            var expired = JsonConvert.DeserializeObject<AuthenticationModel>(SignInStandIn.Server.IssueTokens("testbuilder", -60));
            expired.RefreshToken = "revoked";
            LEGORoot.session.SetAuthData(expired);
            bool unauthorized = false;
            LEGORoot.authenticationProvider.ReceivedUnauthorized += () => unauthorized = true;

            // The expired token makes Download try a refresh, which the server refuses; the
            // asserts expect a null profile, the Unauthorized event and a cleared session.
            var profile = SignInStandIn.Run(LEGORoot.profileService.Download());

            Assert.Null(profile);
            Assert.True(unauthorized);
            Assert.False(LEGORoot.session.HasActiveSession());
        }

        [Fact]
        public void RefusedCodeLeavesTheUserSignedOut()
        {
            var legoId = SignInStandIn.StartProgram().Resolve<ILEGOIDService>();
            // A browser that posts back a code the service never issued.
            BrowserPostsBack("code=forged");

            var response = SignInStandIn.Run(legoId.Login(true, true, 30));

            // The round trip through the page still answers 200 even though no sign-in happened,
            // so the status alone does not show success.
            Assert.Equal(200, response.StatusCode);
            Assert.False(legoId.IsAuthenticated);
            Assert.Null(LEGORoot.session.AccessToken);
        }

        /// <summary>
        /// A browser that, shown a page, posts the given form body back to the page's redirect address.
        /// </summary>
        private static void BrowserPostsBack(string body)
        {
            UnityEngine.Application.OpenURLHandler = url => Task.Run(async () =>
            {
                var redirect = Uri.UnescapeDataString(new Uri(url).Query.Split("redirect_uri=")[1].Split('&')[0]);
                await Task.Delay(200);
                using var client = new HttpClient();
                await client.PostAsync(redirect, new StringContent(body, System.Text.Encoding.UTF8, "application/x-www-form-urlencoded"));
            });
        }

        [Fact]
        public void AnAnswerFromTheAccountPageThatCannotBeReadFailsThePage()
        {
            var legoId = SignInStandIn.StartProgram().Resolve<ILEGOIDService>();
            SignInStandIn.Run(legoId.Register(true, true, 30));
            // Register has already signed in with the default browser; only the account page that
            // follows gets the body "code", which carries no value.
            BrowserPostsBack("code");

            Assert.Null(SignInStandIn.Run(legoId.EditProfile(true, 30)));
        }

        [Fact]
        public void LoginTimesOutWhenTheBrowserNeverReturns()
        {
            var legoId = SignInStandIn.StartProgram().Resolve<ILEGOIDService>();
            // This handler never posts back, so the one-second login ends with status 417 and a
            // TimeoutException.
            UnityEngine.Application.OpenURLHandler = _ => { };

            var response = SignInStandIn.Run(legoId.Login(true, true, 1));

            Assert.Equal(417, response.StatusCode);
            Assert.IsType<TimeoutException>(response.Exception);
        }

        [Fact]
        public void RegistrationSignsInTheNewAccount()
        {
            var legoId = SignInStandIn.StartProgram().Resolve<ILEGOIDService>();

            var response = SignInStandIn.Run(legoId.Register(true, true, 30));

            Assert.Equal(200, response.StatusCode);
            Assert.True(legoId.IsAuthenticated);
            Assert.StartsWith("builder-", LEGORoot.profileService.UserProfile.Username);
        }

        [Fact]
        public void GuestAccountIsCreatedWithoutABrowserWhenAllowed()
        {
            SignInStandIn.StartProgram();
            // The flag is static and shared with later tests, so the finally block turns it off
            // even when an assert fails.
            SetupData.AllowGuestAccount = true;
            try
            {
                Assert.True(SignInStandIn.Run(LEGORoot.legoIdService.CreateGuestAccount()));
                Assert.True(LEGORoot.legoIdService.IsAuthenticated);
                Assert.Equal(10, LEGORoot.authenticationProvider.AuthorizationLevel);
            }
            finally
            {
                SetupData.AllowGuestAccount = false;
            }
        }

        [Fact]
        public void DeviceFlowTokensSignIn()
        {
            SignInStandIn.StartProgram();
            var tokenEndpoint = LEGORoot.configurationManager.openIDConfiguration.TokenEndpoint;
            using var client = new HttpClient();
            var form = new System.Collections.Generic.Dictionary<string, string> { ["client_id"] = "studio-desktop" };
            // Run is applied twice: once to await the post and once to read the response body.
            var device = JObject.Parse(SignInStandIn.Run(SignInStandIn.Run(client.PostAsync(
                LEGORoot.configurationManager.openIDConfiguration.DeviceAuthorizationEndpoint, new FormUrlEncodedContent(form))).Content.ReadAsStringAsync()));
            SignInStandIn.Run(global::Stubs.Browser.SystemBrowser.Visit((string)device["verification_uri_complete"]));
            form["grant_type"] = "urn:ietf:params:oauth:grant-type:device_code";
            form["device_code"] = (string)device["device_code"];
            var tokens = SignInStandIn.Run(SignInStandIn.Run(client.PostAsync(tokenEndpoint, new FormUrlEncodedContent(form))).Content.ReadAsStringAsync());

            LEGORoot.legoIdService.LoginFromDeviceFlow(JsonConvert.DeserializeObject<AuthenticationModel>(tokens));

            Assert.True(LEGORoot.legoIdService.IsAuthenticated);
            Assert.NotNull(SignInStandIn.Run(LEGORoot.profileService.Download()));
        }

        [Fact]
        public void DeletedAccountIsNoticed()
        {
            var legoId = SignInStandIn.StartProgram().Resolve<ILEGOIDService>();
            SignInStandIn.Run(legoId.Register(true, true, 30));
            // A freshly registered account is not deleted; only after the deletion page has run
            // does the check turn true.
            Assert.False(SignInStandIn.Run(LEGORoot.legoIdService.IsAccountDeleted()));

            SignInStandIn.Run(legoId.OpenAccountDeletion(true, 30));

            Assert.True(SignInStandIn.Run(LEGORoot.legoIdService.IsAccountDeleted()));
        }

        [Fact]
        public void NicknameChangeReachesTheProfile()
        {
            var legoId = SignInStandIn.StartProgram().Resolve<ILEGOIDService>();
            SignInStandIn.Run(legoId.Register(true, true, 30));
            // The profile arrives after the sign-in completes.
            SignInStandIn.WaitFor(() => LEGORoot.profileService.UserProfile != null);
            // The service is built directly over the SDK's shared HTTP service instead of being
            // resolved from the container.
            var displayNames = new DisplayNameService(LEGORoot.httpService);
            bool? refused = null, accepted = null;

            // The callbacks receive whether the change succeeded: the invalid name is expected to
            // be refused and the second name accepted. The profile download that follows must then
            // carry "BrickFan".
            SignInStandIn.Run(displayNames.ChangeNickName("not valid!", ok => refused = !ok));
            SignInStandIn.Run(displayNames.ChangeNickName("BrickFan", ok => accepted = ok));

            Assert.True(refused);
            Assert.True(accepted);
            Assert.Equal("BrickFan", SignInStandIn.Run(LEGORoot.profileService.Download()).DisplayName);
        }
    }
}
