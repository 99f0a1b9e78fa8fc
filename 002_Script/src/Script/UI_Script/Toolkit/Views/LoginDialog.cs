/*
 * Sign-in popup that keeps a LoginInfo copy of what the user typed, puts it back into the fields
 * whenever the view is built or reloaded, and raises Submitted with the current field values when
 * the user signs in. The State property drives a style class on the root, which element gets focus
 * and whether the sign-in button is enabled. Closing raises Cancelled unless the state is Success,
 * and closing is refused while a sign-in is in progress. Custom key and navigation handlers move
 * focus between the forgot-password and close buttons.
 */
using Script.Services;
using Studio.DataModel.Preferences.DataTypes;
using Studio.UI.Utility;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;
using IViewRoot = Studio.UI.IViewRoot;

namespace Script.UI_Script.Toolkit.Views
{
    public class LoginDialog : PopupView, ILoginDialog
    {
        private const string k_UsernameFieldName = "UsernameInput";
        private const string k_PasswordFieldName = "PasswordInput";
        private const string k_StayLoggedInToggleName = "StaySignedInToggle";
        private const string k_LoginButtonName = "SignInButton";
        private const string k_CreateAccountButtonName = "CreateAccountButton";
        private const string k_ForgotPasswordButtonName = "ForgotPasswordButton";
        private const string k_DoneButtonName = "DoneButton";

        public const string ErrorStyleClass = "login-dialog--error";
        public const string ProgressStyleClass = "login-dialog--progress";
        public const string SuccessStyleClass = "login-dialog--success";

        /// <summary>
        /// Starts as the constructor's LoginInfo and is updated by the field change handlers, so a
        /// view reload restores what was typed rather than the original values.
        /// </summary>
        private ILoginDialog.LoginInfo _loginInfo;
        private ILoginDialog.StateType _stateType;

        [Inject] private IURLOpener _urlOpener;
        [Inject] private IExternalLinksService _externalLinksService;


        public ILoginDialog.StateType State
        {
            get => _stateType;
            set
            {
                // Assigning the same state does nothing, so focus is not moved again and the style
                // class is not toggled.
                if(value == _stateType)
                {
                    return;
                }

                // The old state's class is removed before the field changes. For example, Error to
                // InProgress drops login-dialog--error, adds login-dialog--progress, leaves focus
                // where it is and disables the sign-in button.
                VisualElementUtility.SetContainsClass(VisualElement, ClassNameForState(_stateType), false);

                _stateType = value;

                VisualElementUtility.SetContainsClass(VisualElement, ClassNameForState(_stateType), true);

                FocusInitialElement();
                UpdateLoginButtonEnabled();
            }
        }
        
        public TextField UsernameField { get; private set; }
        
        public TextField PasswordField { get; private set; }
        
        public Toggle StayLoggedInToggle { get; private set; }
        
        public Button LoginButton { get; private set; }
        
        public Button CreateAccountButton { get; private set; }

        public Button ForgotPasswordButton { get; private set; }
        
        public Button DoneButton { get; private set; }


        public event System.Action Cancelled;
        
        public event System.Action<ILoginDialog.LoginInfo> Submitted;

        public LoginDialog(IViewRoot document, IShadowRoot shadowRoot, ILoginDialog.LoginInfo loginInfo) : base(document, shadowRoot)
        {
            _loginInfo = loginInfo;
            
            SetupUI();

            // Registered in the trickle-down phase so the root sees key presses before the focused
            // child handles them.
            VisualElement.RegisterCallback<KeyDownEvent>(HandleVisualElementKeyDown, TrickleDown.TrickleDown);
        }

        
        protected override void HandleViewReloaded()
        {
            base.HandleViewReloaded();
            
            SetupUI();
        }
        
        /// <summary>
        /// Runs at construction and after each reload. It finds the elements by name, hooks their
        /// callbacks, copies _loginInfo into them and sets focus for the current state; the close
        /// button and title come from the base popup, whose own private SetupUI ran earlier.
        /// </summary>
        private void SetupUI()
        {
            UsernameField = VisualElement.Q<TextField>(k_UsernameFieldName);
            PasswordField = VisualElement.Q<TextField>(k_PasswordFieldName);
            StayLoggedInToggle = VisualElement.Q<Toggle>(k_StayLoggedInToggleName);
            LoginButton = VisualElement.Q<Button>(k_LoginButtonName);
            CreateAccountButton = VisualElement.Q<Button>(k_CreateAccountButtonName);
            ForgotPasswordButton = VisualElement.Q<Button>(k_ForgotPasswordButtonName);
            DoneButton = VisualElement.Q<Button>(k_DoneButtonName);
            
            SetupCallbacks();
            SetupInitialState(_loginInfo);
            FocusInitialElement();
        }

        private void FocusInitialElement()
        {
            // InProgress has no branch, so focus stays where it was while a sign-in runs; Error
            // focuses the password for a retry.
            if(State == ILoginDialog.StateType.Default)
            {
                UsernameField.Focus();
            }
            else if (State == ILoginDialog.StateType.Error)
            {
                PasswordField.Focus();
            }
            else if (State == ILoginDialog.StateType.Success)
            {
                DoneButton.Focus();
            }
        }

        private void SetupCallbacks()
        {
            UsernameField.RegisterCallback<ChangeEvent<string>>(OnChangeUsername);
            PasswordField.RegisterCallback<ChangeEvent<string>>(OnChangePassword);
            StayLoggedInToggle.RegisterCallback<ChangeEvent<bool>>(OnChangeStayLoggedIn);
            PasswordField.RegisterCallback<NavigationSubmitEvent>(OnSubmitPassword);
            LoginButton.clicked += OnClickLogin;
            CreateAccountButton.clicked += OnClickCreateAccount;
            ForgotPasswordButton.clicked += OnClickForgotPassword;
            DoneButton.clicked += OnClickClose;

            ForgotPasswordButton.RegisterCallback<NavigationMoveEvent>(HandleForgotPasswordButtonNavigationMove);
            ForgotPasswordButton.AddManipulator(new StudioCursorManipulator(MouseCursorManager.MouseState.Link, false));
        }
        
        private void HandleVisualElementKeyDown(KeyDownEvent evt)
        {
            // Acts only when the close button has focus and Shift alone is held with Tab, so
            // Ctrl+Shift+Tab is ignored.
            if(VisualElement.focusController.focusedElement != CloseButton)
            {
                return;
            }
            
            if(evt.keyCode == KeyCode.Tab && evt.modifiers == EventModifiers.Shift)
            {
                // The focus change is scheduled to run after this event is handled, so it replaces
                // any focus move caused by the key press itself and sends reverse tabbing from
                // close back to forgot password.
                VisualElement.schedule.Execute(() => ForgotPasswordButton.Focus());
            }
        }

        private void HandleForgotPasswordButtonNavigationMove(NavigationMoveEvent evt)
        {
            // Down or Next goes to the close button and Up or Previous goes to create account.
            // PreventDefault runs for every direction, so Left and Right do nothing here.
            switch (evt.direction)
            {
                case NavigationMoveEvent.Direction.Down:
                case NavigationMoveEvent.Direction.Next:
                    CloseButton.Focus();
                    break;
                case NavigationMoveEvent.Direction.Up:
                case NavigationMoveEvent.Direction.Previous:
                    CreateAccountButton.Focus();
                    break;
            }
            
            evt.PreventDefault();
        }
        
        private void SetupInitialState(ILoginDialog.LoginInfo loginInfo)
        {
            StayLoggedInToggle.value = loginInfo.StayLoggedIn;
            UsernameField.value = loginInfo.Username ?? string.Empty;
            PasswordField.value = loginInfo.Password ?? string.Empty;

            // Clears the error look, then works out the button state from the restored values.
            VisualElement.RemoveFromClassList(ErrorStyleClass);
            UpdateLoginButtonEnabled();
        }
        
        private void UpdateLoginButtonEnabled()
        {
            // Enabled only when both fields are non-empty and no sign-in is in progress. A filled
            // username with an empty password gives disabled; both filled in the Error state gives
            // enabled.
            LoginButton.SetEnabled(!string.IsNullOrEmpty(UsernameField.value) &&
                                   !string.IsNullOrEmpty(PasswordField.value) && _stateType != ILoginDialog.StateType.InProgress);
        }
        
        private void OnChangeUsername(ChangeEvent<string> evt)
        {
            _loginInfo.Username = evt.newValue;
            UpdateLoginButtonEnabled();
        }

        private void OnChangePassword(ChangeEvent<string> evt)
        {
            _loginInfo.Password = evt.newValue;
            UpdateLoginButtonEnabled();
        }
        
        private void OnChangeStayLoggedIn(ChangeEvent<bool> evt)
        {
            _loginInfo.StayLoggedIn = evt.newValue;
        }
        
        private void OnClickCreateAccount()
        {
            // Opens a page only when the links service has a URL for the key; otherwise the click
            // does nothing.
            if (_externalLinksService.TryGetExternalLink(ExternalLinkKeyEnum.PriviNex_User_CreateNewAccount, out string url))
            {
               _urlOpener.OpenURL(url);
            }
        }
        
        private void OnClickForgotPassword()
        {
            if (_externalLinksService.TryGetExternalLink(ExternalLinkKeyEnum.PriviNex_User_ForgotPassword, out string url))
            {
               _urlOpener.OpenURL(url);
            }
        }
        
        private void OnClickLogin()
        {
            Login();
        }
        
        private void OnSubmitPassword(NavigationSubmitEvent evt)
        {
            // A navigation submit from the password field takes the same path as the sign-in
            // button.
            Login();
        }

        protected override void OnClickClose()
        {
            // Closing is ignored while a sign-in is in progress, whether it comes from the close
            // button or the close shortcut.
            if(State == ILoginDialog.StateType.InProgress)
            {
                return;
            }
            
            // Default and Error count as giving up and raise Cancelled before closing; Success
            // closes without it.
            if(State != ILoginDialog.StateType.Success)
            {
                Cancelled?.Invoke();
            }

            base.OnClickClose();
        }
        
        protected override bool HandleKeyboardShortcutEvent(KeyboardShortcutItemT evt)
        {
            if (KeyboardShortcutItemT.LoginView_Close == evt)
            {
                OnClickClose();
                return true;
            }

            return base.HandleKeyboardShortcutEvent(evt);
        }

        private void Login()
        {
            // Builds a fresh LoginInfo from the controls' current values, not from _loginInfo, and
            // does not change State.
            var loginInfo = new ILoginDialog.LoginInfo
            {
                Username = UsernameField.value,
                Password = PasswordField.value,
                StayLoggedIn = StayLoggedInToggle.value
            };

            Submitted?.Invoke(loginInfo);
        }

        private string ClassNameForState(ILoginDialog.StateType state)
        {
            // Default maps to no class; any value outside the four states throws
            // ArgumentOutOfRangeException.
            return state switch
            {
                ILoginDialog.StateType.Default => null,
                ILoginDialog.StateType.Error => ErrorStyleClass,
                ILoginDialog.StateType.InProgress => ProgressStyleClass,
                ILoginDialog.StateType.Success => SuccessStyleClass,
                _ => throw new System.ArgumentOutOfRangeException(nameof(state), state, null)
            };
        }
    }
}
