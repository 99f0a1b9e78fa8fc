/*
 * Drives a two-tab home-screen panel built with Unity UI Toolkit, one tab for the user's own
 * creations and one for liked creations, both sharing one scroll view. The constructor fills the
 * element properties from the root element, creates observable filter and sort values, builds the
 * two tab sub-components and the tab view, and wires dropdown menus and button handlers. Picking a
 * dropdown option changes an observable, and its change handler rewrites the dropdown label. The
 * IsLoadingModels, IsLoggedIn and TotalModelCount setters and tab switches refresh which panels
 * are visible. Button clicks are not handled here but raised as events for outside code.
 */
using System;
using Cysharp.Threading.Tasks;
using Studio.Common.Observables;
using Studio.DataModel.BackendData;
using Studio.UI;
using Studio.UI.Components;
using Studio.UI.Controls;
using Studio.UI.Dropdown;
using Studio.UI.Utility;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;

namespace Script.UI_Script.Toolkit.Views.HomeScreen
{
    public class HomeScreenMyStudioAndMyLikesTabViewComponent : IHomeScreenMyStudioAndMyLikesTabViewComponent
    {
        /// <summary>
        /// Shown as the disabled first item of the publish-status menu.
        /// </summary>
        public const string PublishStatusHeader = "PUBLISH STATUS";
        public const string PublishStatusAllDisplayName = "All designs";
        public const string PublishStatusUnpublishedDisplayName = "Private";
        public const string PublishStatusStudioGalleryDisplayName = "Published";

        public const string MyModelsSortTypeHeader = "SORT BY";
        public const string MyModelsSortTypeCreationDateDisplayName = "Creation date";
        public const string MyModelsSortTypeModelNameDisplayName = "Model name";
        public const string MyModelsSortTypeModifiedDateDisplayName = "Modified date";

        /// <summary>
        /// The four messages below are picked by the current tab in UpdateTabDependentElements.
        /// </summary>
        public const string NoResultsTextMyStudio = "You currently do not have any creations.";
        public const string NoResultsTextMyLikes = "You currently do not have any liked creations.";
        public const string SignInTextMyStudio = "To view your creations, sign in using your PriviNex account.";
        public const string SignInTextMyLikes = "To view your liked creations, sign in using your PriviNex account.";

        public const string NoResultsActionTextMyStudio = "Start building";
        public const string NoResultsActionTextMyLikes = "Browse Studio Gallery";
        
        /// <summary>
        /// Handed to the tab view as the class for the active tab button.
        /// </summary>
        public const string ActiveTabButtonClass = "gallery-category-button--active";

        /// <summary>
        /// Order of the publish-status entries in the dropdown menu built by
        /// CreatePublishStatusMenuCallback.
        /// </summary>
        public static readonly MyModelPublishStatus[] PublishStatusOrder =
        {
            MyModelPublishStatus.All, MyModelPublishStatus.Unpublished, MyModelPublishStatus.StudioGallery
        };

        /// <summary>
        /// Order of the sort entries offered on the MyStudio tab by CreateSortMenuCallback.
        /// </summary>
        public static readonly MyModelsSortType[] MyModelsSortTypeOrder =
        {
            MyModelsSortType.CreationDate, MyModelsSortType.ModelName, MyModelsSortType.ModifiedDate
        };
        
        private bool _isLoadingModels;

        private bool _isLoggedIn;
        
        /// <summary>
        /// Null means the count is not known yet; UpdateResultDisplay then shows "Fetching
        /// creations..." and treats the view as still loading.
        /// </summary>
        private int? _totalModelCount;

        public VisualElement RootElement { get; }
        
        /// <summary>
        /// All [VisualElementReference] properties are assigned by
        /// VisualElementUtility.GetVisualElementReferences in the constructor, and the
        /// constructor's later steps depend on them already being set.
        /// </summary>
        [VisualElementReference]
        public DropdownMenuButton PublishStatusDropdown { get; private set; }

        [VisualElementReference]
        public DropdownMenuButton VisibilityDropdown { get; private set; }

        [VisualElementReference]
        public DropdownMenuButton SortDropdown { get; private set; }

        [VisualElementReference]
        public DropdownMenuButton PublishDateDropdown { get; private set; }

        [VisualElementReference]
        public Label ModelCountLabel { get; private set; }
        
        [VisualElementReference]
        public Button MyStudioSignInButton { get; private set; }
        
        [VisualElementReference]
        public VisualElement NoResultsDisplay { get; private set; }
        
        [VisualElementReference]
        public Label NoResultsLabel { get; private set; }
        
        [VisualElementReference]
        public Button NoResultsActionButton { get; private set; }
        
        [VisualElementReference]
        public Button ResetFiltersButton { get; private set; }

        [VisualElementReference]
        public VisualElement NotLoggedInDisplay { get; private set; }
        
        [VisualElementReference]
        public Label NotLoggedInLabel { get; private set; }
        
        [VisualElementReference]
        public VisualElement LoadingDisplay { get; private set; }

        /// <summary>
        /// Passed to both tab sub-components, so the two tabs draw their items into this one scroll
        /// view; it is hidden while logged out.
        /// </summary>
        [VisualElementReference]
        public ScrollView MyStudioModelScrollView { get; private set; }
        
        [VisualElementReference]
        public Button MyStudioModelsTabButton { get; private set; }
        
        [VisualElementReference]
        public Button MyLikedModelsTabButton { get; private set; }
        
        [VisualElementReference]
        public VisualElement MyStudioModelsTabRoot { get; private set; }
        
        [VisualElementReference]
        public VisualElement MyLikedModelsTabRoot { get; private set; }
        
        [VisualElementReference]
        public Button LoadMoreModelsButton { get; private set; }
        
        public event Action LoginButtonPressed;
        
        public event Action NoResultsActionRequested;
        
        public event Action ResetFiltersRequested;
        
        public event Action LoadMoreModelsRequested;

        /// <summary>
        /// Each observable below backs one dropdown; its ValueChanged handler keeps that dropdown's
        /// label in step with the value.
        /// </summary>
        public IObservableValue<MyModelPublishStatus> SelectedPublishStatus { get; }
        
        public IObservableValue<GalleryVisibilityFilter> SelectedVisibilityFilter { get; }

        /// <summary>
        /// Sort choice for the MyStudio tab; SelectedSortType holds the separate choice for the
        /// MyLikes tab, and both share SortDropdown.
        /// </summary>
        public IObservableValue<MyModelsSortType> SelectedMyModelsSortType { get; }
        
        public IObservableValue<GalleryModelSortType> SelectedSortType { get; }

        /// <summary>
        /// Shared by both tabs through the ORDER section of the sort menu; no change handler is
        /// attached to it here.
        /// </summary>
        public IObservableValue<SortOrder> SelectedSortOrder { get; }

        public IObservableValue<GalleryPublishDateFilter> SelectedPublishedFilter { get; }

        public HomeScreenMyStudioTabViewComponent MyStudioTab { get; }
        
        public HomeScreenMyLikesTabViewComponent MyLikesTab { get; }
        
        public TabViewComponent<HomeScreenMyStudioAndMyLikesTab> TabView { get; }

        /// <summary>
        /// Explicit interface members return the concrete sub-components through the interface
        /// types.
        /// </summary>
        IHomeScreenMyStudioTabViewComponent IHomeScreenMyStudioAndMyLikesTabViewComponent.MyStudioTab => MyStudioTab;

        IHomeScreenMyLikesTabViewComponent IHomeScreenMyStudioAndMyLikesTabViewComponent.MyLikesTab => MyLikesTab;

        ITabViewComponent<HomeScreenMyStudioAndMyLikesTab> IHomeScreenMyStudioAndMyLikesTabViewComponent.TabView => TabView;

        /// <summary>
        /// Each of the three setters returns early when the value is unchanged, so
        /// UpdateResultDisplay runs only on a real change.
        /// </summary>
        public bool IsLoadingModels 
        {
            get => _isLoadingModels;
            set
            {
                if (_isLoadingModels == value)
                {
                    return;
                }
                
                _isLoadingModels = value;
                UpdateResultDisplay();
            }
        }
        
        public bool IsLoggedIn
        {
            get => _isLoggedIn;
            set
            {
                if (_isLoggedIn == value)
                {
                    return;
                }
                
                _isLoggedIn = value;
                UpdateResultDisplay();
            }
        }
        
        /// <summary>
        /// Lifted int? equality counts null == null as equal, so null to null is skipped, while
        /// null to 0 counts as a change and refreshes the display.
        /// </summary>
        public int? TotalModelCount
        {
            get => _totalModelCount;
            set
            {
                if (_totalModelCount == value)
                {
                    return;
                }
                
                _totalModelCount = value;
                UpdateResultDisplay();
            }
        }

        public HomeScreenMyStudioAndMyLikesTabViewComponent(
            VisualElement rootElement,
            MyStudioItemViewComponent.Factory myStudioItemFactory,
            GalleryItemViewComponent.Factory galleryItemFactory,
            IScrollSettings scrollSettings)
        {
            RootElement = rootElement;
            
            // Must come first: every later step in this constructor reads the element properties
            // it fills.
            VisualElementUtility.GetVisualElementReferences(this, rootElement);

            SelectedPublishStatus = new ObservableValue<MyModelPublishStatus>();
            SelectedVisibilityFilter = new ObservableValue<GalleryVisibilityFilter>();
            SelectedMyModelsSortType = new ObservableValue<MyModelsSortType>();
            SelectedSortType = new ObservableValue<GalleryModelSortType>();
            SelectedSortOrder = new ObservableValue<SortOrder>();
            SelectedPublishedFilter = new ObservableValue<GalleryPublishDateFilter>();

            // Both tabs are given MyStudioModelScrollView as their scroll view.
            MyStudioTab = new HomeScreenMyStudioTabViewComponent(MyStudioModelsTabRoot, MyStudioModelScrollView, myStudioItemFactory);
            MyLikesTab = new HomeScreenMyLikesTabViewComponent(MyLikedModelsTabRoot, MyStudioModelScrollView, galleryItemFactory);
            
            // Only MyStudio is added with the extra true argument; the tab change subscription
            // keeps dropdowns and messages matched to the current tab.
            TabView = new TabViewComponent<HomeScreenMyStudioAndMyLikesTab>(null, "tab--inactive", ActiveTabButtonClass);
            TabView.AddTab(HomeScreenMyStudioAndMyLikesTab.MyStudio, MyStudioModelsTabButton, MyStudioModelsTabRoot, true);
            TabView.AddTab(HomeScreenMyStudioAndMyLikesTab.MyLikes, MyLikedModelsTabButton, MyLikedModelsTabRoot);
            TabView.CurrentTabChanged += _ => UpdateTabDependentElements();

            // Sets the labels once from the starting values; the change handlers subscribed below
            // update them afterwards. SortDropdown is set again by UpdateTabDependentElements at
            // the end of the constructor.
            PublishStatusDropdown.Text = PublishStatusValueToDisplayName(SelectedPublishStatus.Value);
            VisibilityDropdown.Text = HomeScreenGalleryTabViewComponent.VisibilityFilterValueToDisplayName(SelectedVisibilityFilter.Value);
            SortDropdown.Text = MyModelsSortTypeValueToDisplayName(SelectedMyModelsSortType.Value);
            PublishDateDropdown.Text = HomeScreenGalleryTabViewComponent.PublishedFilterValueToDisplayName(SelectedPublishedFilter.Value);
            
            // Menus come from callbacks returning a new wrapper, so CreateSortMenuCallback reads
            // the current tab at the moment it is called.
            PublishStatusDropdown.CreateMenuCallback = CreatePublishStatusMenuCallback;
            VisibilityDropdown.CreateMenuCallback = CreateVisibilityMenuCallback;
            SortDropdown.CreateMenuCallback = CreateSortMenuCallback;
            PublishDateDropdown.CreateMenuCallback = CreatePublishedMenuCallback;

            MyStudioSignInButton.clicked += HandleClickSignInButton;

            SelectedPublishStatus.ValueChanged += HandleSelectedPublishStatusValueChanged;
            SelectedVisibilityFilter.ValueChanged += HandleSelectedVisibilityFilterValueChanged;
            SelectedMyModelsSortType.ValueChanged += HandleSelectedMyModelsSortTypeValueChanged;
            SelectedSortType.ValueChanged += HandleSelectedSortTypeValueChanged;
            SelectedPublishedFilter.ValueChanged += HandleSelectedPublishedFilterValueChanged;
            
            NoResultsActionButton.clicked += HandleClickNoResultsActionButton;
            ResetFiltersButton.clicked += HandleClickResetFiltersButton;
            LoadMoreModelsButton.clicked += HandleClickLoadMoreModelsButton;
            
            MyStudioModelScrollView.mouseWheelScrollSize = scrollSettings.ScrollSpeed;
            
            // Lets FixTabButtonSize run after the root element gets its geometry, when label sizes
            // can be measured.
            rootElement.RegisterCallback<GeometryChangedEvent>(OnRootElementGeometryChanged);

            // Runs the two refreshes once for the starting state; UpdateResultDisplay does nothing
            // while no tab is current.
            UpdateResultDisplay();
            UpdateTabDependentElements();
        }

        /// <summary>
        /// Unregisters itself on the first call, so the width fix runs only once even if the
        /// geometry changes again; the task is not awaited.
        /// </summary>
        private void OnRootElementGeometryChanged(GeometryChangedEvent evt)
        {
            RootElement.UnregisterCallback<GeometryChangedEvent>(OnRootElementGeometryChanged);
            FixTabButtonSize().Forget();
        }
        
        /// <summary>
        /// Makes the labels bold, waits one frame so layout is worked out with bold text, pins each
        /// label's width to that measured bold width, then clears the inline font style. The
        /// buttons then keep the same width whether their text is drawn bold or not.
        /// </summary>
        private async UniTask FixTabButtonSize()
        {
            // Q<Label>() returns the first Label found under each tab button.
            Label myStudioModelsLabel = MyStudioModelsTabButton.Q<Label>();
            Label myLikedModelsLabel = MyLikedModelsTabButton.Q<Label>();

            myStudioModelsLabel.style.unityFontStyleAndWeight = new StyleEnum<FontStyle>(FontStyle.Bold);
            myLikedModelsLabel.style.unityFontStyleAndWeight = new StyleEnum<FontStyle>(FontStyle.Bold);

            await UniTask.Yield();

            // layout.width is read only after the yield, so it holds the width with bold text.
            myStudioModelsLabel.style.width = new StyleLength(myStudioModelsLabel.layout.width);
            myStudioModelsLabel.style.unityFontStyleAndWeight = new StyleEnum<FontStyle>(StyleKeyword.Null);
            
            myLikedModelsLabel.style.width = new StyleLength(myLikedModelsLabel.layout.width);
            myLikedModelsLabel.style.unityFontStyleAndWeight = new StyleEnum<FontStyle>(StyleKeyword.Null);
        }

        /// <summary>
        /// Shows the dropdowns and texts that belong to the current tab. MyStudio shows the
        /// publish-status dropdown, MyLikes shows visibility and publish-date, and the sort
        /// dropdown is left visible for both. With no current tab both flags are false, so those
        /// three are hidden and the texts are empty.
        /// </summary>
        private void UpdateTabDependentElements()
        {
            bool showMyStudioDropdowns = TabView.CurrentTab == HomeScreenMyStudioAndMyLikesTab.MyStudio;
            bool showMyLikedDropdowns = TabView.CurrentTab == HomeScreenMyStudioAndMyLikesTab.MyLikes;
            
            PublishStatusDropdown.style.display = 
            new StyleEnum<DisplayStyle>(showMyStudioDropdowns ? DisplayStyle.Flex : DisplayStyle.None);
            VisibilityDropdown.style.display = 
            new StyleEnum<DisplayStyle>(showMyLikedDropdowns ? DisplayStyle.Flex : DisplayStyle.None);
            PublishDateDropdown.style.display = 
            new StyleEnum<DisplayStyle>(showMyLikedDropdowns ? DisplayStyle.Flex : DisplayStyle.None);

            // Each switch throws for any tab value other than null, MyStudio or MyLikes.
            NoResultsLabel.text = TabView.CurrentTab switch
            {
                null => string.Empty,
                HomeScreenMyStudioAndMyLikesTab.MyStudio => NoResultsTextMyStudio,
                HomeScreenMyStudioAndMyLikesTab.MyLikes => NoResultsTextMyLikes,
                _ => throw new ArgumentOutOfRangeException()
            };
            NoResultsActionButton.text = TabView.CurrentTab switch
            {
                null => string.Empty,
                HomeScreenMyStudioAndMyLikesTab.MyStudio => NoResultsActionTextMyStudio,
                HomeScreenMyStudioAndMyLikesTab.MyLikes => NoResultsActionTextMyLikes,
                _ => throw new ArgumentOutOfRangeException()
            };

            NotLoggedInLabel.text = TabView.CurrentTab switch
            {
                null => string.Empty,
                HomeScreenMyStudioAndMyLikesTab.MyStudio => SignInTextMyStudio,
                HomeScreenMyStudioAndMyLikesTab.MyLikes => SignInTextMyLikes,
                _ => throw new ArgumentOutOfRangeException()
            };
            
            // Reads whichever of the two sort observables belongs to the current tab, because
            // SortDropdown is shared.
            SortDropdown.Text = TabView.CurrentTab switch
            {
                null => string.Empty,
                HomeScreenMyStudioAndMyLikesTab.MyStudio => MyModelsSortTypeValueToDisplayName(SelectedMyModelsSortType.Value),
                HomeScreenMyStudioAndMyLikesTab.MyLikes => HomeScreenGalleryTabViewComponent.SortTypeValueToDisplayName(SelectedSortType.Value),
                _ => throw new ArgumentOutOfRangeException()
            };
        }

        /// <summary>
        /// Returns early while no tab is current. Otherwise it works out visibility from login,
        /// loading and the total count. Example: logged in, count 0, not loading gives
        /// isLoadingMore false, so the no-results display shows and loading is hidden. Logged in
        /// with count null gives isLoadingMore true, so the spinner shows and the label reads
        /// "Fetching creations...". Logged out, only the not-logged-in display shows.
        /// </summary>
        private void UpdateResultDisplay()
        {
            if (TabView.CurrentTab == null)
            {
                return;
            }
            
            var isLoadingMore = IsLoadingModels || !_totalModelCount.HasValue;
            // N0 formats the count with group separators and no decimals in the current culture,
            // for example 1234 as "1,234" where the separator is a comma; the <b> tags are rich
            // text in the label.
            ModelCountLabel.text = _totalModelCount.HasValue ? $"<b>{_totalModelCount:N0} creations</b>" : "Fetching creations...";
            LoadingDisplay.style.display = 
            new StyleEnum<DisplayStyle>(_isLoggedIn && isLoadingMore ? DisplayStyle.Flex : DisplayStyle.None);
            NoResultsDisplay.style.display = 
            new StyleEnum<DisplayStyle>(_isLoggedIn && _totalModelCount == 0 && !isLoadingMore ? DisplayStyle.Flex : DisplayStyle.None);
            NotLoggedInDisplay.style.display = 
            new StyleEnum<DisplayStyle>(_isLoggedIn ? DisplayStyle.None : DisplayStyle.Flex);
            MyStudioModelScrollView.style.display = 
            new StyleEnum<DisplayStyle>(_isLoggedIn ? DisplayStyle.Flex : DisplayStyle.None);

            // The loaded item count comes from the current tab's own item list, so the load-more
            // check is for that tab.
            var itemCount = TabView.CurrentTab switch
            {
                null => 0,
                HomeScreenMyStudioAndMyLikesTab.MyStudio => MyStudioTab.MyStudioItems.ItemCount,
                HomeScreenMyStudioAndMyLikesTab.MyLikes => MyLikesTab.GalleryItems.ItemCount,
                _ => throw new ArgumentOutOfRangeException()
            };
            // Lifted int? comparison is false when the total is null. Example: 20 items loaded,
            // total 45, not loading, so the button shows; at 45 of 45, or while loading, it is
            // hidden.
            LoadMoreModelsButton.style.display = 
            new StyleEnum<DisplayStyle>(itemCount < _totalModelCount && _totalModelCount != null && !isLoadingMore ? DisplayStyle.Flex : DisplayStyle.None);
        }

        /// <summary>
        /// The click handlers only raise events; the null-conditional call means nothing happens if
        /// no one has subscribed.
        /// </summary>
        private void HandleClickNoResultsActionButton()
        {
            NoResultsActionRequested?.Invoke();
        }
        
        private void HandleClickResetFiltersButton()
        {
            ResetFiltersRequested?.Invoke();
        }
        
        private void HandleClickLoadMoreModelsButton()
        {
            LoadMoreModelsRequested?.Invoke();
        }

        /// <summary>
        /// The old value is ignored; the label is rebuilt from the new value.
        /// </summary>
        private void HandleSelectedPublishStatusValueChanged(MyModelPublishStatus _, MyModelPublishStatus newValue)
        {
            PublishStatusDropdown.Text = PublishStatusValueToDisplayName(newValue);
        }
        
        private void HandleSelectedVisibilityFilterValueChanged(GalleryVisibilityFilter _, GalleryVisibilityFilter newValue)
        {
            VisibilityDropdown.Text = HomeScreenGalleryTabViewComponent.VisibilityFilterValueToDisplayName(newValue);
        }
        
        /// <summary>
        /// Writes the shared sort label only while MyStudio is current, so a change here does not
        /// overwrite the label the MyLikes tab is showing; UpdateTabDependentElements restores the
        /// right label on a tab switch.
        /// </summary>
        private void HandleSelectedMyModelsSortTypeValueChanged(MyModelsSortType _, MyModelsSortType newValue)
        {
            if (TabView.CurrentTab == HomeScreenMyStudioAndMyLikesTab.MyStudio)
            {
                SortDropdown.Text = MyModelsSortTypeValueToDisplayName(newValue);
            }
        }
        
        /// <summary>
        /// Same guard as the MyStudio sort handler, for the MyLikes tab.
        /// </summary>
        private void HandleSelectedSortTypeValueChanged(GalleryModelSortType _, GalleryModelSortType newValue)
        {
            if (TabView.CurrentTab == HomeScreenMyStudioAndMyLikesTab.MyLikes)
            {
                SortDropdown.Text = HomeScreenGalleryTabViewComponent.SortTypeValueToDisplayName(newValue);
            }
        }
        
        private void HandleSelectedPublishedFilterValueChanged(GalleryPublishDateFilter _, GalleryPublishDateFilter newValue)
        {
            PublishDateDropdown.Text = HomeScreenGalleryTabViewComponent.PublishedFilterValueToDisplayName(newValue);
        }
        
        /// <summary>
        /// Builds the menu as a disabled header item followed by one entry per value in
        /// PublishStatusOrder, tied to SelectedPublishStatus and labelled by
        /// PublishStatusValueToDisplayName.
        /// </summary>
        private IDropdown CreatePublishStatusMenuCallback()
        {
            var dropdown = new GenericDropdownMenuWrapper(PublishStatusDropdown, false);

            dropdown.AddDisabledItem(PublishStatusHeader);
            dropdown.AddMenuItems(SelectedPublishStatus, PublishStatusOrder, PublishStatusValueToDisplayName);
            
            return dropdown;
        }
        
        private IDropdown CreateVisibilityMenuCallback()
        {
            var dropdown = new GenericDropdownMenuWrapper(VisibilityDropdown, false);

            dropdown.AddDisabledItem("SHOW");
            dropdown.AddMenuItems(SelectedVisibilityFilter, HomeScreenGalleryTabViewComponent.VisibilityFilterOrder, HomeScreenGalleryTabViewComponent.VisibilityFilterValueToDisplayName);
            
            return dropdown;
        }
        
        /// <summary>
        /// The first section holds the current tab's sort options under the same SORT BY header;
        /// the else branch runs for MyLikes and also when no tab is current. After a separator, the
        /// ORDER section binds the shared SelectedSortOrder for both tabs.
        /// </summary>
        private IDropdown CreateSortMenuCallback()
        {
            var dropdown = new GenericDropdownMenuWrapper(SortDropdown, false);

            if (TabView.CurrentTab == HomeScreenMyStudioAndMyLikesTab.MyStudio)
            {
                dropdown.AddDisabledItem(MyModelsSortTypeHeader);
                dropdown.AddMenuItems(SelectedMyModelsSortType, MyModelsSortTypeOrder, MyModelsSortTypeValueToDisplayName);
            }
            else
            {
                dropdown.AddDisabledItem(MyModelsSortTypeHeader);
                dropdown.AddMenuItems(SelectedSortType, HomeScreenGalleryTabViewComponent.SortTypeOrder, HomeScreenGalleryTabViewComponent.SortTypeValueToDisplayName);
            }
            dropdown.AddSeparator();
            dropdown.AddDisabledItem("ORDER");
            dropdown.AddMenuItems(SelectedSortOrder, HomeScreenGalleryTabViewComponent.SortOrderOrder, HomeScreenGalleryTabViewComponent.SortOrderValueToDisplayName);
            
            return dropdown;
        }
        
        private IDropdown CreatePublishedMenuCallback()
        {
            var dropdown = new GenericDropdownMenuWrapper(PublishDateDropdown, false);

            dropdown.AddDisabledItem("TIMEFRAME");
            dropdown.AddMenuItems(SelectedPublishedFilter, HomeScreenGalleryTabViewComponent.PublishedFilterOrder, HomeScreenGalleryTabViewComponent.PublishedFilterValueToDisplayName);
            
            return dropdown;
        }

        private void HandleClickSignInButton()
        {
            LoginButtonPressed?.Invoke();
        }

        /// <summary>
        /// Maps each publish status to its display name; any value not listed gives an empty
        /// string.
        /// </summary>
        public static string PublishStatusValueToDisplayName(MyModelPublishStatus value)
        {
            return value switch
            {
                MyModelPublishStatus.All => PublishStatusAllDisplayName,
                MyModelPublishStatus.Unpublished => PublishStatusUnpublishedDisplayName,
                MyModelPublishStatus.StudioGallery => PublishStatusStudioGalleryDisplayName,
                _ => string.Empty
            };
        }

        /// <summary>
        /// Same mapping for the MyStudio sort types, with an empty string for unlisted values.
        /// </summary>
        public static string MyModelsSortTypeValueToDisplayName(MyModelsSortType value)
        {
            return value switch
            {
                MyModelsSortType.CreationDate => MyModelsSortTypeCreationDateDisplayName,
                MyModelsSortType.ModelName => MyModelsSortTypeModelNameDisplayName,
                MyModelsSortType.ModifiedDate => MyModelsSortTypeModifiedDateDisplayName,
                _ => string.Empty
            };
        }
        
        /// <summary>
        /// Zenject placeholder factory: Create takes the root VisualElement, and the container
        /// supplies the constructor's other arguments.
        /// </summary>
        public class Factory : PlaceholderFactory<VisualElement, HomeScreenMyStudioAndMyLikesTabViewComponent>
        {
        }
    }
}
