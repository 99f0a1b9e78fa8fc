/*
 * Checks how the static LEGORoot comes up with the program and goes down again. The container
 * hands out the same session, sign-in and profile instances that LEGORoot holds. The OpenID
 * configuration is read from the test server and cached on disk, and Cleanup removes both. A
 * second test swaps in a request factory whose OpenID request fails, showing that a failed
 * download leaves the cached configuration in place. Each test runs Cleanup itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using LEGO.IntegrationSDK;
using LEGO.IntegrationSDK.Base.Networking;
using LEGO.IntegrationSDK.Base.Setup;
using LEGO.IntegrationSDK.LEGOID;
using LEGO.IntegrationSDK.LEGOID.Profile;
using LEGO.IntegrationSDK.Utils;
using Xunit;

namespace Studio.Tests.IntegrationSDK
{
    public class LEGORootTests
    {
        [Fact]
        public void SdkStartsWithTheProgramCachesItsConfigurationAndCleansUp()
        {
            var container = SignInStandIn.StartProgram();

            Assert.Same(LEGORoot.session, container.Resolve<ISession>());
            Assert.Same(LEGORoot.legoIdService, container.Resolve<ILEGOIDService>());
            Assert.Same(LEGORoot.profileService, container.Resolve<IProfileService>());
            Assert.Equal(SignInStandIn.Server.HttpBase, LEGORoot.configurationManager.openIDConfiguration.Issuer.ToString());
            var cached = ApplicationPaths.GetApplicationConfigurationPath();
            // The cache file is written in the background, so its existence is polled before its
            // content, which includes the client id, is read.
            SignInStandIn.WaitFor(() => File.Exists(cached));
            Assert.Contains("studio-desktop", File.ReadAllText(cached));

            SignInStandIn.Run(LEGORoot.Cleanup());

            // After Cleanup the static session is null and the cached configuration file is gone.
            Assert.Null(LEGORoot.session);
            Assert.False(File.Exists(cached));
        }

        // Requests as the SDK makes them, except that the OpenID configuration answers 500.
        sealed class OpenIdConfigurationFails : IRequestFactory, IRequest
        {
            readonly RequestFactory _real = new RequestFactory();

            public IRequest CreateRequest(Uri uri, byte[] rawdata = null, string body = null, UnityEngine.WWWForm form = null, Dictionary<string, string> headers = null, Dictionary<string, string> querryParams = null) =>
                uri.AbsolutePath.EndsWith("openid-configuration") ? this : _real.CreateRequest(uri, rawdata, body, form, headers, querryParams);

            /// <summary>
            /// The header and abort calls do nothing, because the 500 reply depends on neither.
            /// </summary>
            public void AddAuthorizationHeader(KeyValuePair<string, string> kvp) { }
            public Task<HttpResponse> SendRequest(Uri uri, string method, bool binaryresponse = false) => Task.FromResult(new HttpResponse { StatusCode = 500 });
            public void Abort() { }
        }

        [Fact]
        public void AFailedOpenIdDownloadKeepsTheCachedConfiguration()
        {
            SignInStandIn.StartProgram();
            var cached = Path.Combine(ApplicationPaths.GetCachedConfigsPaths(), "LEGOSDK/Prod/OpenIDConfiguration.json");
            // Waits until the first download has filled the cache, so that the later failure has a
            // non-empty file to keep.
            SignInStandIn.WaitFor(() => File.Exists(cached) && new FileInfo(cached).Length > 0);
            // Only the HTTP service is replaced; the running authentication provider is passed in
            // unchanged.
            LEGORoot.httpService = new HttpService().InitializeForTests(LEGORoot.authenticationProvider, new OpenIdConfigurationFails(), new LEGODebugLoggerInstance());
            try
            {
                SignInStandIn.Run(LEGORoot.configurationManager.DownloadAllConfigs(SetupData.GOUrl, 15f));

                // After the 500, the file is still non-empty and the issuer is still the test
                // server's.
                Assert.NotEqual("", File.ReadAllText(cached));
                Assert.Equal(SignInStandIn.Server.HttpBase, LEGORoot.configurationManager.openIDConfiguration?.Issuer.ToString());
            }
            finally
            {
                // Cleanup runs in finally, so it happens even when an assert fails.
                SignInStandIn.Run(LEGORoot.Cleanup());
            }
        }
    }
}
