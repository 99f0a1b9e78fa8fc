/*
 * Signs in at start from a token placed in the SDK session, as if it had been saved earlier. It
 * then checks the signed-in user on a normal backend and the maintenance notice when the backend
 * reports PriviNex as unavailable.
 */
using System.Linq;
using LEGO.IntegrationSDK;
using LEGO.IntegrationSDK.LEGOID.Models;
using Newtonsoft.Json;
using Script.Services;
using Studio.Application.Services;
using Studio.Tests.IntegrationSDK;
using Studio.UI.Services;
using UnityEngine.UIElements;
using Xunit;
using Zenject;

namespace Studio.Tests.BFF
{
    /// <summary>
    /// Sign-in at start with the SDK's saved token, as the start joins it.
    /// </summary>
    public class LoginStartupServiceTests
    {
        /// <summary>
        /// Starts the program through SignInStandIn and puts freshly issued tokens into
        /// LEGORoot.session. It then runs LoginWithSavedInfoAsync to completion, so the container
        /// comes back already past the startup sign-in.
        /// </summary>
        private static DiContainer StartWithSavedToken()
        {
            var container = SignInStandIn.StartProgram();
            LEGORoot.session.SetAuthData(JsonConvert.DeserializeObject<AuthenticationModel>(SignInStandIn.Server.IssueTokens("testbuilder", 3600)));
            HostScene.RunFramesUntilDone(container.Resolve<ILoginStartupService>().LoginWithSavedInfoAsync());
            return container;
        }

        [Fact]
        public void ASavedTokenSignsIn()
        {
            using var backend = BackendStandIn.Start();

            var container = StartWithSavedToken();

            Assert.Equal("1001", container.Resolve<IBffAccessTokenService>().LoggedInUser.UserId);
        }

        [Fact]
        public void DuringMaintenanceTheNoticeIsShownInstead()
        {
            using var backend = BackendStandIn.Start();
            // The backend is switched to report the service as unavailable before the program
            // starts.
            backend.PriviNexAvailable = false;

            var container = StartWithSavedToken();

            Assert.False(container.Resolve<IBffAccessTokenService>().IsLoggedIn);
            // Instead of a sign-in, the panel shows a label reading "Maintenance Time".
            Assert.Contains(container.Resolve<IViewRootFactory>().Panel.Query<Label>().ToList(), l => l.text == "Maintenance Time");
        }
    }
}
