/*
 * Runs the interactive sign-in sequence: an optional first-time notice, then a browser login
 * through _legoIDService, then an exchange of the session access token through _tokenService.
 * Dialogs cover success, account linking, the age gate, timeout and failure. Callbacks passed to
 * ShowLogin build up in two delegate fields until an outcome takes them: success or cancel clears
 * both fields and invokes only its own. Retry buttons call SignInWithLEGOAccountAsync again, so
 * the flow is a chain of dialog callbacks rather than one awaited call. DoLoggedInAction skips all
 * of this when _tokenService already reports a login.
 */
using Cysharp.Threading.Tasks;
using Script.PriviNex.Analytics;
using Script.Preference;
using Studio.Application.Utility;
using Script.UI_Script.Toolkit.Views;
using Studio.Application.Services;
using System;
using UnityEngine;
using Zenject;

namespace Script.Services
{
    /// <summary>
    /// Drives the sign-in dialogs. The LEGO Account login runs first, and its access token is then
    /// exchanged for a PriviNex login. Every failure dialog leads back into the same flow through
    /// its Yes button.
    /// </summary>
    public class PriviNexLoginDialogService : IPriviNexLoginDialogService
    {
        public static readonly IOkayDialog.InitializationData MaintenanceMessageData =
            new IOkayDialog.InitializationData()
            {
                Title = "Maintenance Time",
                Content = "Login to PriviNex is temporary unavailable due to server maintenance. Please try it later.",
            };

        /// <summary>
        /// IsChecked false means "Stay signed in" starts unticked, so auth data is saved only when
        /// the user ticks it.
        /// </summary>
        public static readonly IOkayDialogWithCheckbox.InitializationData SignInSuccessMessageData =
            new IOkayDialogWithCheckbox.InitializationData()
            {
                Title = "Sign in successful",
                Content = "You’ve successfully signed in with your LEGO® Account.\n",
                CheckboxText = "Stay signed in",
                OkayButtonText = "Close",
                IsChecked = false,
            };

        public static readonly IOkayDialog.InitializationData SignInAgeGateMessageData =
            new IOkayDialog.InitializationData()
            {
                Title = "PriviNex® Studio™ is for grown-ups",
                Content = "Unfortunately, you’re not old enough to sign in.",
                OkayButtonText = "Close",
            };

        public static readonly IYesNoDialog.InitializationData AccountMergerFlowMessageData =
            new IYesNoDialog.InitializationData()
            {
                Title = "PriviNex® Account info required",
                Content = "Please follow the steps in the web browser.",
                NoButtonText = "Cancel",
                YesButtonText = "Continue",
            };

        public static readonly IYesNoDialog.InitializationData ConfirmAccountMergeProcessMessageData =
            new IYesNoDialog.InitializationData()
            {
                Title = "Complete sign in process",
                Content = "Once you have merged your LEGO® Account with your PriviNex® Account, please click “Confirm” below.",
                NoButtonText = "Cancel",
                YesButtonText = "Confirm",
            };

        /// <summary>
        /// Shown for any result that is not success, linking or timeout; Continue restarts from the
        /// browser login.
        /// </summary>
        public static readonly IYesNoDialog.InitializationData SignInFailedMessageData =
            new IYesNoDialog.InitializationData()
            {
                Title = "Sign in failed",
                Content = "Something went wrong. Please try again.",
                NoButtonText = "Cancel",
                YesButtonText = "Continue",
            };

        /// <summary>
        /// Used only for the timed-out browser login; Continue retries that login.
        /// </summary>
        public static readonly IYesNoDialog.InitializationData SignInFailedDueToTimeoutMessageData =
            new IYesNoDialog.InitializationData
            {
                Title = "Session timed out",
                Content = "Your session has timed out due to inactivity. Please follow the steps in the web browser.",
                NoButtonText = "Cancel",
                YesButtonText = "Continue",
            };

        public static readonly IOkayDialog.InitializationData BetaErrorMessageData =
            new IOkayDialog.InitializationData
            {
                Title = "Error",
                Content = "Your account has not been approved for beta service.\r\nIf this is a mistake, please contact support@helpdesk.example",
            };

        public static readonly IOkayDialog.InitializationData TimeoutMessageData =
            new IOkayDialog.InitializationData
            {
                Title = "Timeout",
                Content = "Login to PriviNex timed out. This could be an one time issue or a connection issue.\r\nPlease try again."
            };

        public static readonly IOkayDialog.InitializationData PasswordResetMessageData =
            new IOkayDialog.InitializationData
            {
                Title = "Error",
                Content = "Password reset required. \nPlease proceed with the process on the PriviNex webpage.",
            };

        public static readonly IOkayDialog.InitializationData AccountRecoveryMessageData =
            new IOkayDialog.InitializationData
            {
                Title = "Error",
                Content = "Account recovery required. \nPlease proceed with the process on the PriviNex webpage.",
            };

        public static readonly IOkayDialog.InitializationData DeviceBlockedMessageData =
            new IOkayDialog.InitializationData
            {
                Title = "Error",
                Content = "Device blocked.",
            };

        private readonly IBffAccessTokenService _tokenService;
        private readonly IStudioAnalyticsService _analyticsService;
        private readonly IOkayDialog.Factory _okayDialogFactory;
        private readonly IYesNoDialog.Factory _yesNoDialogFactory;
        private readonly IOkayDialogWithCheckbox.Factory _okayDialogWithCheckboxFactory;
        private readonly IURLOpener _urlOpener;
        private readonly IThirdPartyServicesStatusService _thirdPartyServicesStatusService;
        private readonly LEGO.IntegrationSDK.LEGOID.ISession _session;
        private readonly LEGO.IntegrationSDK.LEGOID.ILEGOIDService _legoIDService;
        private readonly YesNoDialogDontShowAgainPreferences _yesNoDialogDontShowAgainPreferences;
        /// <summary>
        /// Both URLs keep their String.Empty default when the external links service has no entry
        /// for the key.
        /// </summary>
        private readonly string _accountMergeFlowURL = String.Empty;
        private readonly string _accountSignInHelpPageURL = String.Empty;

        /// <summary>
        /// These are multicast delegates: each ShowLogin call made before an outcome adds another
        /// subscriber, so one outcome invokes every waiting caller's callback.
        /// </summary>
        private Action _loginSuccessCallback;
        private Action _loginCancelCallback;
        private bool _autoClose;

        /// <summary>
        /// Built on each call because the content embeds the help URL resolved in the constructor
        /// as a rich-text link.
        /// </summary>
        private IOkayDialogWithCheckbox.InitializationData CreateFirstTimeSignInMessageData(
            string helpPageUrl)
        {
            return new IOkayDialogWithCheckbox.InitializationData()
            {
                Title = "LEGO® Account sign in required",
                Content = $"A new window will open in your web browser. Please follow the steps to sign in.\n\n<a href=\"{helpPageUrl}\"><color=#40a0ff>Learn more</color></a>",
                CheckboxText = "Don't show again",
                OkayButtonText = "Continue",
                IsChecked = false,
            };
        }

        public PriviNexLoginDialogService(IBffAccessTokenService tokenService, IStudioAnalyticsService analyticsService, IOkayDialog.Factory okayDialogFactory, IOkayDialogWithCheckbox.Factory okayDialogWithCheckboxFactory, IURLOpener urlOpener,
            IExternalLinksService externalLinksService, IThirdPartyServicesStatusService thirdPartyServicesStatusService, YesNoDialogDontShowAgainPreferences yesNoDialogDontShowAgainPreferences,
            LEGO.IntegrationSDK.LEGOID.ISession session, LEGO.IntegrationSDK.LEGOID.ILEGOIDService legoIDService, IYesNoDialog.Factory yesNoDialogFactory)
        {
            _tokenService = tokenService;
            _analyticsService = analyticsService;
            _okayDialogFactory = okayDialogFactory;
            _okayDialogWithCheckboxFactory = okayDialogWithCheckboxFactory;
            _urlOpener = urlOpener;
            _thirdPartyServicesStatusService = thirdPartyServicesStatusService;
            _yesNoDialogDontShowAgainPreferences = yesNoDialogDontShowAgainPreferences;
            _session = session;
            _legoIDService = legoIDService;
            _yesNoDialogFactory = yesNoDialogFactory;

            _urlOpener = urlOpener;

            if (externalLinksService.TryGetExternalLink(ExternalLinkKeyEnum.PriviNex_User,  out var accountMergeFlowURL))
            {
                _accountMergeFlowURL = accountMergeFlowURL;    
            }
            
            if (externalLinksService.TryGetExternalLink(ExternalLinkKeyEnum.HelpArticle_PriviNex_SignIn,  out var accountSignInHelpPageURL))
            {
                _accountSignInHelpPageURL = accountSignInHelpPageURL;    
            }
        }

        public void ShowLogin(Action loginSuccessCallback = null, Action loginCancelCallback = null, bool autoClose = false)
        {
            // Adding null leaves a field unchanged. A second ShowLogin while a flow is open adds
            // its callbacks to the same pending outcome and starts another dialog sequence.
            _loginSuccessCallback += loginSuccessCallback;
            _loginCancelCallback += loginCancelCallback;

            // The first-time notice appears until the user continues with its checkbox ticked.
            if (_yesNoDialogDontShowAgainPreferences.DontShowFirstTimeSignInMessage.Value == false)
            {
                var dialog = _okayDialogWithCheckboxFactory.Create(CreateFirstTimeSignInMessageData(_accountSignInHelpPageURL));
                dialog.Submitted += (data) =>
                {
                    if (data.IsOkay)
                    {
                        // The preference is written only on Continue; if IsOkay is false, the
                        // stored choice is left as it is and the flow cancels.
                        _yesNoDialogDontShowAgainPreferences.DontShowFirstTimeSignInMessage.Value = data.IsChecked;
                        SignInWithLEGOAccountAsync().Forget();
                    }
                    else
                    {
                        LoginDialog_Cancelled();
                    }
                };
            }
            else
            {
                SignInWithLEGOAccountAsync().Forget();
            }
        }

        private async UniTaskVoid SignInWithLEGOAccountAsync()
        {
            // 1. Login with LEGO Account
            var response = await _legoIDService.Login(true, true, 100);

            // Only status 200 goes on to the token exchange. Within it, IsAuthenticated being
            // false is handled as the age gate.
            if (response.StatusCode == 200)
            {
                if (_legoIDService.IsAuthenticated)
                {
                    // 2. Login with PriviNex Account
                    var result = await _tokenService.LoginWithLEGOAccessTokenAsync(_session.AccessToken);

                    // A. Login success.
                    if (result.Status == LoginStatus.Success)
                    {
                        ShowSignInSuccessMessage();
                    }
                    // B. Required to merge PriviNex Account.
                    else if (result.Status == LoginStatus.AccountNotLinked)
                    {
                        ShowAccountMergeFlowMessage();
                    }
                    // C. Login fail / Connection fail
                    else
                    {
                        ShowSignInFailedMessage();
                    }
                }
                else
                {
                    // This dialog has no Submitted handler, so the pending callbacks are neither
                    // invoked nor cleared until a later flow ends.
                    _okayDialogFactory.Create(SignInAgeGateMessageData);
                }
            }
            // TimeoutException
            else if (response.StatusCode == 417 &&
                     response.Exception is TimeoutException)
            {
                var dialog = _yesNoDialogFactory.Create(SignInFailedDueToTimeoutMessageData);
                dialog.Submitted += (isYes) =>
                {
                    if (isYes)
                    {
                        SignInWithLEGOAccountAsync().Forget();
                    }
                    else
                    {
                        LoginDialog_Cancelled();
                    }
                };
            }
            // Login fail / Connection fail
            else
            {
                ShowSignInFailedMessage();
            }

            // Runs after whichever dialog was created. Dialogs are not awaited, so the window is
            // brought forward before the user answers.
            ApplicationUtility.SwitchToThisWindow();
        }

        private void ShowSignInSuccessMessage()
        {
            var signInSucessDialog = _okayDialogWithCheckboxFactory.Create(SignInSuccessMessageData);
            signInSucessDialog.Submitted += (data) =>
            {
                // The fields are cleared before invoking, so a callback that calls ShowLogin or
                // DoLoggedInAction again starts with fresh delegates instead of running itself
                // twice.
                var successCallback = _loginSuccessCallback;
                _loginSuccessCallback = null;
                _loginCancelCallback = null;
                successCallback?.Invoke();

                // Auth data is saved only when the box is ticked and the dialog is confirmed,
                // while the success callback runs in either case.
                if (data.IsChecked && data.IsOkay)
                {
                    _session.SaveAuthData();
                }
            };
        }

        /// <summary>
        /// Continue opens the PriviNex page in the browser and then shows the confirm dialog right
        /// away. The user comes back to it after finishing the merge in the browser.
        /// </summary>
        private void ShowAccountMergeFlowMessage()
        {
            var dialog = _yesNoDialogFactory.Create(AccountMergerFlowMessageData);
            dialog.Submitted += (isYes) =>
            {
                if (isYes)
                {
                    _urlOpener.OpenURL(_accountMergeFlowURL);
                    // The confirm dialog is created immediately after the URL is opened, without
                    // waiting for the browser step.
                    ShowConfirmAccountMergeProcessMessage();
                }
                else
                {
                    LoginDialog_Cancelled();
                }
            };
        }

        private void ShowConfirmAccountMergeProcessMessage()
        {
            var dialog = _yesNoDialogFactory.Create(ConfirmAccountMergeProcessMessageData);
            dialog.Submitted += (isYes) =>
            {
                if (isYes)
                {
                    TrySignIntoPriviNexAndHandleResponseAsync().Forget();
                }
                else
                {
                    LoginDialog_Cancelled();
                }
            };
        }

        /// <summary>
        /// This retries only the PriviNex token exchange with the existing LEGO session and does
        /// not reopen the browser login. A second AccountNotLinked is shown as a plain
        /// failure.
        /// </summary>
        private async UniTaskVoid TrySignIntoPriviNexAndHandleResponseAsync()
        {
            // Reuses _session.AccessToken from the earlier browser login. The failure dialog's
            // Continue then restarts the full login rather than this exchange.
            var result = await _tokenService.LoginWithLEGOAccessTokenAsync(_session.AccessToken);
            if (result.Status == LoginStatus.Success)
            {
                ShowSignInSuccessMessage();
            }
            else
            {
                ShowSignInFailedMessage();
            }
        }

        private void ShowSignInFailedMessage()
        {
            // Reached from both the initial login and the post-merge retry, and both retry paths
            // go back to the browser login.
            var dialog = _yesNoDialogFactory.Create(SignInFailedMessageData);
            dialog.Submitted += (isYes) =>
            {
                if (isYes)
                {
                    SignInWithLEGOAccountAsync().Forget();
                }
                else
                {
                    LoginDialog_Cancelled();
                }
            };
        }

        public void DoLoggedInAction(Action loggedInAction = null, Action loginCancelCallback = null)
        {
            // IsLoggedIn is checked once. Otherwise loggedInAction becomes the success callback
            // and runs when the success dialog is submitted.
            if (_tokenService.IsLoggedIn)
            {
                loggedInAction?.Invoke();
            }
            else
            {
                ShowLogin(loggedInAction, loginCancelCallback, true);
            }
        }

        private void LoginDialog_Cancelled()
        {
            // The cancel delegate is copied before the fields are cleared, so a cancel callback
            // that restarts login is not wiped. Pending success callbacks are dropped without
            // being called.
            var cancelCallback = _loginCancelCallback;
            _loginSuccessCallback = null;
            _loginCancelCallback = null;
            cancelCallback?.Invoke();
        }
    }
}
