/*
 * Builds the About, debug-info and login dialogs through their factories in the first scene and
 * drives them by clicks, events and state changes. LoadScene sends every opened URL into a list,
 * so links can be checked without opening anything. Opened works out the address a link key should
 * give, and the About test compares the list with it. The login tests follow the dialog through
 * its states: needing a password, submitting, in progress, error and success.
 */
using System.Collections.Generic;
using Script.Services;
using Script.UI_Script.Toolkit.Views;
using UnityEngine.UIElements;
using Xunit;

namespace Studio.Tests.UI
{
    public class AboutAndLoginTests
    {
        private static Zenject.DiContainer LoadScene(List<string> opened)
        {
            var container = HostScene.LoadFirstScene(out _);
            // Every URL the app opens is appended to the given list instead of being opened.
            UnityEngine.Application.OpenURLHandler = opened.Add;
            return container;
        }

        // The address a link key opens: its URL from the links service, redirected as the endpoints map says.
        private static string Opened(Zenject.DiContainer container, ExternalLinkKeyEnum key)
        {
            Assert.True(container.Resolve<IExternalLinksService>().TryGetExternalLink(key, out var url));
            return container.Resolve<Studio.Application.Services.IExternalEndPointsMapService>().TryGetRedirectUriString(url, out var redirected) ? redirected : url;
        }

        [Fact]
        public void AboutDialogShowsTheVersionAndOpensItsLinks()
        {
            var opened = new List<string>();
            var container = LoadScene(opened);
            try
            {
                var about = (AboutDialogView)container.Resolve<IAboutDialogView.Factory>().Create(
                    new IAboutDialogView.InitializationData { Version = "2.3", IsEarlyAccess = true });
                Assert.Equal("Version 2.3", about.VersionLabel.text);
                Assert.True(about.VisualElement.ClassListContains(AboutDialogView.EarlyAccessUSSClass));

                DialogTests.Click(about.LDrawButton);
                // The second label in the content holds the link tags; a pointer-up link event
                // sent to it acts as a click on the terms-of-service link.
                var label = about.Content.Query<Label>().ToList()[1];
                using (var evt = PointerUpLinkTagEvent.GetPooled(AboutDialogView.PlaceholderLinkTos, "Terms of service"))
                {
                    evt.target = label;
                    label.SendEvent(evt);
                }

                // Order matters: the LDraw link was opened first, then the terms of service.
                Assert.Equal(new[] { Opened(container, ExternalLinkKeyEnum.LDraw), Opened(container, ExternalLinkKeyEnum.TermsOfService) }, opened);
            }
            finally
            {
                UnityEngine.Application.OpenURLHandler = null;
            }
        }

        [Fact]
        public void DebugInfoDialogShowsVersionBranchAndCommit()
        {
            var container = HostScene.LoadFirstScene(out _);
            var dialog = (DebugInfoDialogView)container.Resolve<IDebugInfoDialogView.Factory>().Create(
                new IDebugInfoDialogView.InitializationData { Version = "2.3", BranchName = "main", CommitId = "abc123" });

            Assert.Equal("Version 2.3", dialog.VersionLabel.text);
            // BuildInfo lists the branch and the commit, each after a dash.
            Assert.Contains("- main", dialog.BuildInfo.text);
            Assert.Contains("- abc123", dialog.BuildInfo.text);
        }

        [Fact]
        public void LoginDialogSubmitsWhatWasTypedAndClosingCancels()
        {
            var container = LoadScene(new List<string>());
            // A username given in the LoginInfo fills the field, and focus starts in the username
            // field.
            var dialog = (LoginDialog)container.Resolve<ILoginDialog.Factory>().Create(new ILoginDialog.LoginInfo { Username = "anna" });
            // Nullable, so no submission can be told apart from a submission with empty fields.
            ILoginDialog.LoginInfo? submitted = null;
            int cancelled = 0;
            dialog.Submitted += info => submitted = info;
            dialog.Cancelled += () => cancelled++;
            Assert.Equal("anna", dialog.UsernameField.value);
            Assert.Same(dialog.UsernameField, dialog.VisualElement.focusController.focusedElement);
            Assert.True(dialog.IsTextFieldFocused);

            // Without a password the sign-in button is disabled and a click does nothing.
            DialogTests.Click(dialog.LoginButton);
            Assert.Null(submitted);

            dialog.PasswordField.value = "secret";
            // Clicking the toggle sets StayLoggedIn, which the submitted info must carry.
            DialogTests.Click(dialog.StayLoggedInToggle);
            DialogTests.Click(dialog.LoginButton);
            Assert.Equal("anna", submitted.Value.Username);
            Assert.Equal("secret", submitted.Value.Password);
            Assert.True(submitted.Value.StayLoggedIn);

            // While signing in, closing is ignored; after an error it cancels.
            dialog.State = ILoginDialog.StateType.InProgress;
            // InProgress disables the sign-in button as well as ignoring close.
            Assert.False(dialog.LoginButton.enabledSelf);
            DialogTests.Click(dialog.CloseButton);
            Assert.Equal(0, cancelled);
            dialog.State = ILoginDialog.StateType.Error;
            Assert.True(dialog.VisualElement.ClassListContains(LoginDialog.ErrorStyleClass));
            // On error, focus moves to the password field and the dialog takes the error style
            // class.
            Assert.Same(dialog.PasswordField, dialog.VisualElement.focusController.focusedElement);
            DialogTests.Click(dialog.CloseButton);
            Assert.Equal(1, cancelled);
        }

        [Fact]
        public void LoginDialogDoneAfterSuccessClosesWithoutCancel()
        {
            var container = LoadScene(new List<string>());
            var dialog = (LoginDialog)container.Resolve<ILoginDialog.Factory>().Create(new ILoginDialog.LoginInfo());
            int cancelled = 0;
            dialog.Cancelled += () => cancelled++;

            // In the Success state DoneButton closes the dialog: AwaitClose has already succeeded
            // and Cancelled is not raised.
            dialog.State = ILoginDialog.StateType.Success;
            DialogTests.Click(dialog.DoneButton);

            Assert.Equal(0, cancelled);
            Assert.True(dialog.AwaitClose().Status == Cysharp.Threading.Tasks.UniTaskStatus.Succeeded);
        }

        [Fact]
        public void LoginDialogTakesItsCloseShortcutAndKeysWhileTyping()
        {
            var container = LoadScene(new List<string>());
            var dialog = (LoginDialog)container.Resolve<ILoginDialog.Factory>().Create(new ILoginDialog.LoginInfo());
            int cancelled = 0;
            dialog.Cancelled += () => cancelled++;

            // A popup keeps raw keys and shortcuts from the views below it.
            Assert.True(dialog.HandleCustomEvent(Script.Supports.Events.NGUIKeyDownEvent.GetPooled(UnityEngine.KeyCode.A)));
            // The LoginView_Close shortcut cancels just like the close button and also completes
            // AwaitClose.
            Assert.True(dialog.HandleCustomEvent(Script.Supports.Events.StudioKeyboardShortcutEvent.GetPooled(
                Studio.DataModel.Preferences.DataTypes.KeyboardShortcutItemT.LoginView_Close)));

            Assert.Equal(1, cancelled);
            Assert.True(dialog.AwaitClose().Status == Cysharp.Threading.Tasks.UniTaskStatus.Succeeded);
        }
    }
}
