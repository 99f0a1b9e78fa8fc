/*
 * Builds the home screen popup and connects it to the rest of the program. The constructor looks
 * up named buttons, labels and tab containers, creates each tab's component through its factory,
 * registers the tabs with a tab view, and attaches tooltip and cursor manipulators. Button clicks
 * and several keyboard shortcuts only raise parameterless events; a listener decides what they do.
 * Setting SignedInUser, BackButtonMode, IsFirstLaunch or IsEarlyAccess stores the value and at
 * once refreshes the matching elements. The DisplayOnStart observable and its toggle mirror each
 * other, and the tab view is disposed when the view root is destroyed.
 */
using System;
using Script.Services;
using Studio.Common.Observables;
using Studio.DataModel.Preferences.DataTypes;
using Studio.UI;
using Studio.UI.Components;
using Studio.UI.Utility;
using UnityEngine;
using UnityEngine.UIElements;

namespace Script.UI_Script.Toolkit.Views.HomeScreen
{
    public class HomeScreenView : PopupView, IHomeScreenView
    {
        public event Action SignInButtonPressed;
        public event Action SignOutButtonPressed;
        public event Action NewButtonPressed;
        public event Action OpenButtonPressed;
        public event Action HelpButtonPressed;
        public event Action ForumButtonPressed;
        public event Action FeedbackButtonPressed;
        public event Action TutorialButtonPressed;
        public event Action BackButtonPressed;
        public event Action ForwardButtonPressed;
        public event Action CloseButtonPressed;
        public event Action StudioLogoImagePressed;
        /// <summary>
        /// Null means signed out; any assignment, even of the same value, redraws the sign-in area.
        /// </summary>
        public IHomeScreenView.AccountInfo? SignedInUser
        {
            get => _signedInUser;
            set
            {
                _signedInUser = value;
                UpdateSignedInElement();
            }
        }
        public HomeScreenBackButtonMode BackButtonMode
        {
            get => _backButtonMode;
            set
            {
                _backButtonMode = value;
                UpdateBackButtonElement();
            }
        }
        /// <summary>
        /// Only affects the welcome text, which is visible only while BackButtonMode is None.
        /// </summary>
        public bool IsFirstLaunch
        {
            get => _isFirstLaunch;
            set
            {
                _isFirstLaunch = value;
                UpdateBackButtonElement();
            }
        }
        /// <summary>
        /// One flag drives two things: the feedback button's visibility and the early-access logo
        /// class.
        /// </summary>
        public bool IsEarlyAccess
        {
            get => _isEarlyAccess;
            set
            {
                _isEarlyAccess = value;
                UpdateFeedbackButtonElement();
                UpdateLogo();
            }
        }
        /// <summary>
        /// The getter reads back the inline style that the setter writes, not the style resolved
        /// from the stylesheet.
        /// </summary>
        public bool ShowBlockingOverlay
        {
            get => BlockingOverlay.style.display.value == DisplayStyle.Flex; 
            set => BlockingOverlay.style.display = value ? DisplayStyle.Flex : DisplayStyle.None;
        }
        
        public VisualElement RootElement { get; }
        public VisualElement StudioLogoImage { get; }
        public Button SignInButton { get; }
        public Button SignOutButton { get; }
        public VisualElement SignedInElement { get; }
        public Label UsernameLabel { get; }
        public Button NewButton { get; }
        public Button OpenButton { get; }
        public Button HomeTabButton { get; }
        public Button GalleryTabButton { get; }
        public Button MyStudioTabButton { get; }
        public Button LEGOSetsTabButton { get; }
        public Button HelpButton { get; }
        public Button ForumButton { get; }
        public Button TutorialButton { get; }
        public Button FeedbackButton { get; }
        public Toggle DisplayOnStartToggle { get; }
        public Button BackButton { get; }
        public Label WelcomeLabel { get; }
        public Label BackButtonLabel { get; }
        public VisualElement AvatarImage { get; }
        public VisualElement BlockingOverlay { get; }

        /// <summary>
        /// Explicit interface members hand out the tabs as interface types, while the public
        /// properties expose the concrete components.
        /// </summary>
        IHomeScreenHomeTabViewComponent IHomeScreenView.HomeTab => HomeTab;
        public HomeScreenHomeTabViewComponent HomeTab { get; }
        IHomeScreenGalleryTabViewComponent IHomeScreenView.GalleryTab => GalleryTab;
        public HomeScreenGalleryTabViewComponent GalleryTab { get; }
        IHomeScreenMyStudioAndMyLikesTabViewComponent IHomeScreenView.MyStudioAndMyLikesTab => MyStudioAndMyLikesTab;
        public HomeScreenMyStudioAndMyLikesTabViewComponent MyStudioAndMyLikesTab { get; }
        IHomeScreenModelDetailsTabViewComponent IHomeScreenView.ModelDetailsTab => ModelDetailsTab;
        public HomeScreenModelDetailsTabViewComponent ModelDetailsTab { get; }
        IHomeScreenLEGOSetDetailsTabViewComponent IHomeScreenView.LEGOSetDetailsTab => LEGOSetDetailsTab;
        public HomeScreenLEGOSetDetailsTabViewComponent LEGOSetDetailsTab { get; }
        IHomeScreenLEGOSetsTabViewComponent IHomeScreenView.LEGOSetsTab => LEGOSetsTab;
        public HomeScreenLEGOSetsTabViewComponent LEGOSetsTab { get; }
        ITabViewComponent<HomeScreenTab> IHomeScreenView.TabView => TabView;

        public IObservableValue<bool> DisplayOnStart { get; }
        public TabViewComponent<HomeScreenTab> TabView { get; }
        
        /// <summary>
        /// These names have to match the element names in the layout; Q returns null for a missing
        /// name, and the constructor then fails when it first uses that element.
        /// </summary>
        private const string k_StudioLogoElementName = "StudioLogo";
        private const string k_SignInButtonName = "SignInButton";
        private const string k_SignOutButtonName = "SignOutButton";
        private const string k_SignedInElementName = "SignedInElement";
        private const string k_UsernameLabelName = "UsernameLabel";
        private const string k_NewButtonName = "NewButton";
        private const string k_OpenButtonName = "OpenButton";
        private const string k_HomeTabButtonName = "HomeTabButton";
        private const string k_GalleryTabButtonName = "GalleryTabButton";
        private const string k_MyStudioTabButtonName = "MyStudioTabButton";
        private const string k_LEGOSetsTabButtonName = "LEGOSetsTabButton";
        /// <summary>
        /// These four buttons have names ending in TabButton, but they are never registered with
        /// TabView; they only raise events.
        /// </summary>
        private const string k_HelpButtonName = "HelpTabButton";
        private const string k_ForumButtonName = "ForumTabButton";
        private const string k_TutorialButtonName = "TutorialTabButton";
        private const string k_FeedbackTabButtonName = "FeedbackTabButton";
        private const string k_DisplayOnStartToggleName = "DisplayOnStartToggle";
        private const string k_BackButtonName = "BackButton";
        private const string k_WelcomeLabelName = "WelcomeLabel";
        private const string k_BackButtonLabelName = "BackButtonLabel";
        private const string k_AvatarImageName = "AvatarImage";
        private const string k_BlockingOverlayName = "BlockingOverlay";
        
        private const string k_HomeTabElementName = "HomeScreen_HomeTab";
        private const string k_GalleryTabElementName = "HomeScreen_GalleryTab";
        private const string k_ModelDetailsTabElementName = "HomeScreen_ModelDetailsTab";
        private const string k_MyStudioTabElementName = "HomeScreen_MyStudioAndMyLikesTab";
        private const string k_LEGOSetDetailsElementName = "HomeScreen_LEGOSetDetailsTab";
        private const string k_LEGOSetsTabElementName = "HomeScreen_LEGOSetsTab";

        /// <summary>
        /// Back button captions and welcome texts chosen in UpdateBackButtonElement.
        /// </summary>
        public const string BackButtonTextCloseScreen = "Back to Building";
        public const string BackButtonTextLastTab = "Back";
        public const string WelcomeTextFirstLaunch = "Welcome to Studio!";
        public const string WelcomeText = "Welcome back to Studio!";
        /// <summary>
        /// The same 16-pixel gap is used horizontally and vertically between gallery items.
        /// </summary>
        public static readonly Vector2 GalleryItemSpacingVector = new Vector2(GalleryItemSpacing, GalleryItemSpacing);
        
        public const string StudioEarlyAccessLogoClassName = "logo--early-access";
        public const string InactiveTabClass = "tab--inactive";
        public const string ActiveTabButtonClass = "tab-list__button--current";

        public const int GalleryItemWidth = 360;
        public const int GalleryItemHeight = 324;
        public const int GalleryItemSpacing = 16;
        /// <summary>
        /// Shared sizing for the gallery-style lists; the My Studio tab component passes it, with
        /// the spacing vector, to its virtual list.
        /// </summary>
        public static readonly IListViewItemSizing GalleryItemSizing = new ResponsiveItemSizing(
            new Vector2(GalleryItemWidth, GalleryItemHeight), 270);
        
        private IHomeScreenView.AccountInfo? _signedInUser;
        private HomeScreenBackButtonMode _backButtonMode;
        /// <summary>
        /// Avatar image from the stylesheet, captured once and used whenever a signed-in user has
        /// no avatar texture of their own.
        /// </summary>
        private Texture2D _originalAvatarTexture;
        private bool _isFirstLaunch;
        private bool _isEarlyAccess;
        /// <summary>
        /// Kept as a field so that UpdateBackButtonElement can switch this tooltip on and off with
        /// the back button mode.
        /// </summary>
        private readonly StudioTooltipManipulator _backButtonTooltip;

        public HomeScreenView(
            IViewRoot viewRoot,
            IShadowRoot shadowRoot,
            HomeScreenHomeTabViewComponent.Factory homeTabFactory,
            HomeScreenGalleryTabViewComponent.Factory galleryTabFactory,
            HomeScreenMyStudioAndMyLikesTabViewComponent.Factory myStudioAndLikesTabFactory,
            HomeScreenModelDetailsTabViewComponent.Factory modelDetailsTabFactory,
            HomeScreenLEGOSetDetailsTabViewComponent.Factory setDetailsTabFactory,
            HomeScreenLEGOSetsTabViewComponent.Factory setsTabFactory, 
            ITooltipService tooltipService
        ) : base(viewRoot, shadowRoot)
        {
            RootElement = VisualElement;
            StudioLogoImage = VisualElement.Q<VisualElement>(k_StudioLogoElementName);
            SignInButton = VisualElement.Q<Button>(k_SignInButtonName);
            SignOutButton = VisualElement.Q<Button>(k_SignOutButtonName);
            SignedInElement = VisualElement.Q<VisualElement>(k_SignedInElementName);
            UsernameLabel = VisualElement.Q<Label>(k_UsernameLabelName);
            NewButton = VisualElement.Q<Button>(k_NewButtonName);
            OpenButton = VisualElement.Q<Button>(k_OpenButtonName);
            HomeTabButton = VisualElement.Q<Button>(k_HomeTabButtonName);
            GalleryTabButton = VisualElement.Q<Button>(k_GalleryTabButtonName);
            MyStudioTabButton = VisualElement.Q<Button>(k_MyStudioTabButtonName);
            LEGOSetsTabButton = VisualElement.Q<Button>(k_LEGOSetsTabButtonName);
            HelpButton = VisualElement.Q<Button>(k_HelpButtonName);
            ForumButton = VisualElement.Q<Button>(k_ForumButtonName);
            TutorialButton = VisualElement.Q<Button>(k_TutorialButtonName);
            FeedbackButton = VisualElement.Q<Button>(k_FeedbackTabButtonName);
            DisplayOnStartToggle = VisualElement.Q<Toggle>(k_DisplayOnStartToggleName);
            BackButton = VisualElement.Q<Button>(k_BackButtonName);
            WelcomeLabel = VisualElement.Q<Label>(k_WelcomeLabelName);
            BackButtonLabel = VisualElement.Q<Label>(k_BackButtonLabelName);
            AvatarImage = VisualElement.Q<VisualElement>(k_AvatarImageName);
            BlockingOverlay = VisualElement.Q<VisualElement>(k_BlockingOverlayName);

            var homeTabElement = VisualElement.Q<VisualElement>(k_HomeTabElementName);
            var galleryTabElement = VisualElement.Q<VisualElement>(k_GalleryTabElementName);
            var modelDetailsTabElement = VisualElement.Q<VisualElement>(k_ModelDetailsTabElementName);
            var myStudioTabElement = VisualElement.Q<VisualElement>(k_MyStudioTabElementName);
            var lEGOSetDetailsTabElement = VisualElement.Q<VisualElement>(k_LEGOSetDetailsElementName);
            var lEGOSetsTabElement = VisualElement.Q<VisualElement>(k_LEGOSetsTabElementName);

            // This has to be read before UpdateSignedInElement can overwrite the background image
            // with a user's avatar, or the stylesheet default would be lost as a fallback.
            _originalAvatarTexture = AvatarImage.resolvedStyle.backgroundImage.texture;
            HomeTab = homeTabFactory.Create(homeTabElement);
            GalleryTab = galleryTabFactory.Create(galleryTabElement);
            MyStudioAndMyLikesTab = myStudioAndLikesTabFactory.Create(myStudioTabElement);
            ModelDetailsTab = modelDetailsTabFactory.Create(modelDetailsTabElement);
            LEGOSetDetailsTab = setDetailsTabFactory.Create(lEGOSetDetailsTabElement);
            LEGOSetsTab = setsTabFactory.Create(lEGOSetsTabElement);

            // The toggle is set from the observable without notifying, so this first sync raises
            // no ChangeEvent that would write back into DisplayOnStart.
            DisplayOnStart = new ObservableValue<bool>();
            DisplayOnStartToggle.SetValueWithoutNotify(DisplayOnStart.Value);
            DisplayOnStart.ValueChanged += HandleDisplayOnStartOnValueChanged;

            // The tab view applies these classes to mark which tab and tab button are current or
            // inactive.
            TabView = new TabViewComponent<HomeScreenTab>(inactiveTabClass: InactiveTabClass, activeTabButtonClass: ActiveTabButtonClass);
            TabView.AddTab(HomeScreenTab.Home, HomeTabButton, homeTabElement, true);
            TabView.AddTab(HomeScreenTab.Gallery, GalleryTabButton, galleryTabElement);
            TabView.AddTab(HomeScreenTab.MyStudioAndMyLikes, MyStudioTabButton, myStudioTabElement);
            // The ModelDetails and LEGOSetDetails tabs have no button, so they can only be reached
            // by selecting them in code through TabView.
            TabView.AddTab(HomeScreenTab.ModelDetails, null, modelDetailsTabElement);
            TabView.AddTab(HomeScreenTab.LEGOSetDetails, null, lEGOSetDetailsTabElement);
            TabView.AddTab(HomeScreenTab.LEGOSets, LEGOSetsTabButton, lEGOSetsTabElement);

            // Every click only relays to a matching event; no view state changes here.
            SignInButton.clicked += OnPressSignInButton;
            SignOutButton.clicked += OnPressSignOuButton;
            NewButton.clicked += OnPressNewButton;
            OpenButton.clicked += OnPressOpenButton;
            HelpButton.clicked += OnPressHelpButton;
            ForumButton.clicked += OnPressForumButton;
            TutorialButton.clicked += OnPressTutorialButton;
            BackButton.clicked += OnPressBackButton;
            FeedbackButton.clicked  += OnFeedbackButtonPressed;

            DisplayOnStartToggle.RegisterCallback<ChangeEvent<bool>>(HandleDisplayOnStartToggleValueChanged);
            StudioLogoImage.RegisterCallback<ClickEvent>(OnPressStudioLogoImage);
            // Shows the link cursor over the logo, which can be clicked although it is not a
            // button.
            StudioLogoImage.AddManipulator(new StudioCursorManipulator(MouseCursorManager.MouseState.Link));
            
            // The New tooltip also shows its keyboard shortcut and a help link; the same shortcut
            // is handled in HandleKeyboardShortcutEvent.
            NewButton.AddManipulator(new StudioTooltipManipulator(tooltipService, shortcutItem: KeyboardShortcutItemT.HomeScreen_New, 
                helpLinkKey: ExternalLinkKeyEnum.HelpArticle_CreateANewDesign));

            OpenButton.AddManipulator(new StudioTooltipManipulator(tooltipService, shortcutItem: KeyboardShortcutItemT.HomeScreen_Open));
            
            GalleryTabButton.AddManipulator(new StudioTooltipManipulator(tooltipService));

            MyStudioTabButton.AddManipulator(new StudioTooltipManipulator(tooltipService));

            LEGOSetsTabButton.AddManipulator(new StudioTooltipManipulator(tooltipService));
            
            HelpButton.AddManipulator(new StudioTooltipManipulator(tooltipService));

            ForumButton.AddManipulator(new StudioTooltipManipulator(tooltipService));

            TutorialButton.AddManipulator(new StudioTooltipManipulator(tooltipService));

            SignInButton.AddManipulator(new StudioTooltipManipulator(tooltipService));
            
            SignOutButton.AddManipulator(new StudioTooltipManipulator(tooltipService));

            FeedbackButton.AddManipulator(new StudioTooltipManipulator(tooltipService));

            // The back button tooltip advertises Generic_Close, which HandleKeyboardShortcutEvent
            // turns into CloseButtonPressed.
            _backButtonTooltip = new StudioTooltipManipulator(tooltipService, shortcutItem: KeyboardShortcutItemT.Generic_Close);
            BackButton.AddManipulator(_backButtonTooltip);

            // Applies the field defaults once, so the feedback button, sign-in area and
            // back/welcome area match the initial state before any property is set.
            UpdateFeedbackButtonElement();
            UpdateSignedInElement();
            UpdateBackButtonElement();
        }
        
        private void UpdateFeedbackButtonElement()
        {
            FeedbackButton.style.display = _isEarlyAccess ? DisplayStyle.Flex : DisplayStyle.None;
        }

        /// <summary>
        /// Disposes the tab view before the base class finishes its teardown.
        /// </summary>
        protected override void HandleViewRootDestroyed()
        {
            TabView.Dispose();
            base.HandleViewRootDestroyed();
        }

        private void OnPressSignInButton()
        {
            SignInButtonPressed?.Invoke();
        }

        private void OnPressSignOuButton()
        {
            SignOutButtonPressed?.Invoke();
        }

        private void OnPressNewButton()
        {
            NewButtonPressed?.Invoke();
        }

        private void OnPressOpenButton()
        {
            OpenButtonPressed?.Invoke();
        }

        private void OnPressHelpButton()
        {
            HelpButtonPressed?.Invoke();
        }

        private void OnPressForumButton()
        {
            ForumButtonPressed?.Invoke();
        }

        private void OnPressTutorialButton()
        {
            TutorialButtonPressed?.Invoke();
        }

        private void OnFeedbackButtonPressed()
        {
            FeedbackButtonPressed?.Invoke();
        }

        private void OnPressBackButton()
        {
            BackButtonPressed?.Invoke();
        }

        /// <summary>
        /// The click event's details are not used; any click on the logo raises the event.
        /// </summary>
        private void OnPressStudioLogoImage(ClickEvent evt)
        {
            StudioLogoImagePressed?.Invoke();
        }

        /// <summary>
        /// Returns true when a shortcut is consumed here; anything else falls through to the base
        /// popup handling.
        /// </summary>
        protected override bool HandleKeyboardShortcutEvent(KeyboardShortcutItemT evt)
        {
            switch (evt)
            {
                case KeyboardShortcutItemT.Toggle_BackGesture:
                    // The back gesture has the same effect as clicking Back, raising the same
                    // event.
                    BackButtonPressed?.Invoke();
                    return true;
                case KeyboardShortcutItemT.Toggle_ForwardGesture:
                    // There is no forward button, so this gesture is the only source of
                    // ForwardButtonPressed.
                    ForwardButtonPressed?.Invoke();
                    return true;
                case KeyboardShortcutItemT.HomeScreen_New:
                    // Goes through the same handler as the button, so shortcut and click raise the
                    // same event.
                    OnPressNewButton();
                    return true;
                case KeyboardShortcutItemT.HomeScreen_Open:
                    OnPressOpenButton();
                    return true;
                case KeyboardShortcutItemT.Generic_Close:
                    // No button in this view raises CloseButtonPressed; only this shortcut does.
                    CloseButtonPressed?.Invoke();
                    return true;
            }
            
            return base.HandleKeyboardShortcutEvent(evt);
        }

        /// <summary>
        /// Observable-to-toggle direction; setting the toggle without notifying keeps it from
        /// sending the value back again.
        /// </summary>
        private void HandleDisplayOnStartOnValueChanged(bool oldValue, bool newValue)
        {
            DisplayOnStartToggle.SetValueWithoutNotify(newValue);
        }

        /// <summary>
        /// Toggle-to-observable direction; the observable's change then calls
        /// HandleDisplayOnStartOnValueChanged, which updates the toggle silently, so the round trip
        /// ends there.
        /// </summary>
        private void HandleDisplayOnStartToggleValueChanged(ChangeEvent<bool> evt)
        {
            DisplayOnStart.Value = DisplayOnStartToggle.value;
        }
        
        /// <summary>
        /// Signed in shows the user element and hides the sign-in button; signed out does the
        /// reverse and leaves the hidden username and avatar as they were.
        /// </summary>
        private void UpdateSignedInElement()
        {
            bool isSignedIn = SignedInUser.HasValue;
            
            SignedInElement.style.display = isSignedIn ? DisplayStyle.Flex : DisplayStyle.None;
            SignInButton.style.display = isSignedIn ? DisplayStyle.None : DisplayStyle.Flex;

            if (isSignedIn)
            {
                UsernameLabel.text = SignedInUser.Value.Username;

                var avatar = SignedInUser.Value.Avatar;
                // Unity's object truth test is false for a null or destroyed texture, and either
                // case falls back to the stylesheet avatar.
                if (!avatar)
                {
                    avatar = _originalAvatarTexture;
                }
                AvatarImage.style.backgroundImage = new StyleBackground(avatar);
            }
        }

        private void UpdateLogo()
        {
            // Adds the early-access class when the flag is set and removes it otherwise, so the
            // stylesheet can switch the logo.
            StudioLogoImage.SetContainsClass(StudioEarlyAccessLogoClassName, _isEarlyAccess);
        }

        private void UpdateBackButtonElement()
        {
            // In None mode the welcome label takes the place of the back button, so exactly one
            // of the two is shown.
            bool backButtonVisible = BackButtonMode != HomeScreenBackButtonMode.None;

            BackButton.style.display = backButtonVisible ? DisplayStyle.Flex : DisplayStyle.None;
            WelcomeLabel.style.display = backButtonVisible ? DisplayStyle.None : DisplayStyle.Flex;

            // Only in CloseScreen mode does the back button close the screen, so only then does it
            // show the close-shortcut tooltip.
            _backButtonTooltip.Enabled = _backButtonMode == HomeScreenBackButtonMode.CloseScreen;
            
            if (backButtonVisible)
            {
                // For example, CloseScreen shows "Back to Building", and any other visible mode
                // shows "Back".
                BackButtonLabel.text = _backButtonMode == HomeScreenBackButtonMode.CloseScreen
                    ? BackButtonTextCloseScreen : BackButtonTextLastTab;
            }
            else
            {
                // The welcome text is only refreshed while no back button is shown; a change to
                // IsFirstLaunch made before that takes effect the next time this method runs in
                // None mode.
                WelcomeLabel.text = _isFirstLaunch ? WelcomeTextFirstLaunch : WelcomeText;
            }
        }
    }
}
