/*
 * Drives the sign-in dialog through its UI. It starts the program through SignInStandIn and calls
 * IPriviNexLoginDialogService.ShowLogin with success and cancel callbacks. It clicks panel
 * elements by name and waits on the title label as the browser sign-in moves forward. xUnit
 * creates and disposes one instance per test, so Dispose clears the SDK state before the next test
 * runs.
 */
using System;
using System.Collections.Generic;
using LEGO.IntegrationSDK;
using Script.Preference;
using Script.Services;
using Studio.Application.Services;
using Studio.Application.Signals;
using Studio.Tests.IntegrationSDK;
using Studio.Tests.Startup;
using Studio.UI.Services;
using UnityEngine.UIElements;
using Xunit;
using Zenject;

namespace Studio.Tests.BFF
{
    public class PriviNexLoginDialogServiceTests : IDisposable
    {
        /// <summary>
        /// LEGORoot.Cleanup runs after every test, so a token saved in one test does not sign in
        /// the next.
        /// </summary>
        public void Dispose() => SignInStandIn.Run(LEGORoot.Cleanup());

        [Fact]
        public void FirstSignInExplainsSignsInThroughTheBrowserAndStaysSignedIn()
        {
            using var backend = BackendStandIn.Start();
            var container = SignInStandIn.StartProgram();
            var panel = ((ViewRootFactory)container.Resolve<IViewRootFactory>()).Panel;
            var signals = new List<LoginStateChangedSignal>();
            container.Resolve<SignalBus>().Subscribe<LoginStateChangedSignal>(signals.Add);
            var succeeded = false;

            // The first-time preference is not set yet, so the explanation dialog comes first.
            container.Resolve<IPriviNexLoginDialogService>().ShowLogin(() => succeeded = true);
            Assert.Equal("LEGO® Account sign in required", panel.Q<Label>("TitleLabel").text);
            // Ticking the checkbox on the explanation dialog sets DontShowFirstTimeSignInMessage,
            // which is checked at the end.
            StartupScene.Click(panel.Q("Checkbox"));
            StartupScene.Click(panel.Q("OkayButton"));
            // The ?. operator covers frames where no TitleLabel exists, between one dialog closing
            // and the next opening.
            SignInStandIn.WaitFor(() => panel.Q<Label>("TitleLabel")?.text == "Sign in successful");
            // This checkbox is on the success dialog; the final assertion ties it to the token
            // being saved.
            StartupScene.Click(panel.Q("Checkbox"));
            StartupScene.Click(panel.Q("OkayButton"));

            Assert.True(succeeded);
            Assert.True(container.Resolve<IBffAccessTokenService>().IsLoggedIn);
            Assert.Equal("1001", Assert.Single(signals).LoggedInUser.UserId);
            Assert.True(container.Resolve<YesNoDialogDontShowAgainPreferences>().DontShowFirstTimeSignInMessage.Value);
            Assert.True(LEGORoot.session.IsTokenSaved);
        }

        [Fact]
        public void WithTheBackendDownTheSignInFailureIsReportedAndDismissingItCancels()
        {
            // Starting and disposing the backend at once fixes the port, but nothing is left to
            // serve it.
            BackendStandIn.Start().Dispose();
            var container = SignInStandIn.StartProgram();
            var panel = ((ViewRootFactory)container.Resolve<IViewRootFactory>()).Panel;
            // Setting the preference skips the explanation dialog, so ShowLogin goes straight to
            // the sign-in.
            container.Resolve<YesNoDialogDontShowAgainPreferences>().DontShowFirstTimeSignInMessage.Value = true;
            var succeeded = false;
            var cancelled = false;

            container.Resolve<IPriviNexLoginDialogService>().ShowLogin(() => succeeded = true, () => cancelled = true);
            SignInStandIn.WaitFor(() => panel.Q<Label>("TitleLabel")?.text == "Sign in failed");

            Assert.False(container.Resolve<IBffAccessTokenService>().IsLoggedIn);
            // Dismissing the failure dialog with NoButton runs the cancel callback and never the
            // success callback.
            StartupScene.Click(panel.Q("NoButton"));
            Assert.True(cancelled);
            Assert.False(succeeded);
        }
    }
}
