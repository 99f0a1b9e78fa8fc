/*
 * Builds the home tab of the home screen from a UI Toolkit element tree. The constructor finds
 * each section by name, wraps each section's content list in a list view component fed by an
 * injected item factory, and attaches paged scroll buttons to every horizontal section. All later
 * members use the element references stored during construction, so the tree must already hold
 * every named element when the constructor runs. The Show properties switch a section's display
 * style, and the LEGO set one also resets the header tooltip from the current login state. More
 * buttons are passed on as argument-free events, and the nested Factory creates instances from a
 * root element.
 */
using System;
using Script.Services;
using Studio.Application.Services;
using Studio.UI;
using Studio.UI.Components;
using Studio.UI.Utility;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;

namespace Script.UI_Script.Toolkit.Views.HomeScreen
{
    public class HomeScreenHomeTabViewComponent : IHomeScreenHomeTabViewComponent
    {
        /// <summary>
        /// Section root names, each looked up under the home tab root; the header name is searched
        /// only inside the LEGO set section.
        /// </summary>
        private const string k_TutorialBannerRootName = "HomeScreen_TutorialSection";
        private const string k_RecentFileRootName = "HomeScreen_RecentSection";
        private const string k_LikeRootName = "HomeScreen_LikesSection";
        private const string k_StaffPickRootName = "HomeScreen_StaffPicksSection";
        private const string k_FeaturedRootName = "HomeScreen_FeaturedSection";
        private const string k_LEGOSetRootName = "HomeScreen_LEGOSetSection";
        private const string k_LEGOSet_HeaderRootName = "Header";

        private const string k_HomeTabScrollViewName = "HomeTabScrollView";
        private const string k_ContentListName = "ContentList";
        
        /// <summary>
        /// These names repeat in every section, so each lookup is scoped to one section root rather
        /// than the whole tab.
        /// </summary>
        private const string k_ScrollRightButtonName = "ScrollRightButton";
        private const string k_ScrollRightHideElementName = "ScrollRight";

        private const string k_ScrollLeftButtonName = "ScrollLeftButton";
        private const string k_ScrollLeftHideElementName = "ScrollLeft";
        
        /// <summary>
        /// Every section with a More button uses this same button name, which is why each is
        /// queried from its own section root.
        /// </summary>
        private const string k_InnerScrollViewName = "ScrollView";
        private const string k_MoreButtonName = "MoreButton";

        /// <summary>
        /// Header tooltip shown when not logged in; the logged-in variant below is picked by
        /// UpdateBuildLEGOSetHeaderTooltip. Both contain rich text size and superscript tags for
        /// the registered mark.
        /// </summary>
        public const string k_BuildLEGOSetHeaderTooltip =
            "Displayed LEGO<size=150%><sup>®</sup></size> sets are based on popular sets.";
        
        public const string k_BuildLEGOSetHeaderTooltip_LoggedIn =
            "Displayed LEGO<size=150%><sup>®</sup></size> sets are based on popular sets, My Collection, and My Wanted List.";

        /// <summary>
        /// Read only when ShowLEGOSetItems is set, so the tooltip reflects the login state at that
        /// moment.
        /// </summary>
        private readonly IBffAccessTokenService _tokenService;
        
        /// <summary>
        /// Backing flags for the Show properties; they start false, but the constructor never
        /// applies them, so initial visibility comes from the layout until a setter runs.
        /// </summary>
        private bool _showLikedItems;
        private bool _showStaffPicks;
        private bool _showFeaturedItems;
        private bool _showLEGOSetItems;

        public VisualElement RootElement { get; }

        public Button MoreStaffPicksButton { get; }
        public Button MoreLikedItemsButton { get; }
        public Button MoreLEGOSetsButton { get; }
        
        public ScrollView HomeTabScrollView { get; }

        public VisualElement LikedItemsRootElement { get; }
        public VisualElement StaffPicksRootElement { get; }
        public VisualElement FeaturedItemsRootElement { get; }
        public VisualElement LEGOSetItemsRootElement { get; }
        
        public VisualElement LEGOSetHeaderRootElement { get; }

        public ITutorialBannerViewComponent TutorialBannerViewComponent { get; }
        
        /// <summary>
        /// Explicit interface members hand out the concrete list components under their interface
        /// types.
        /// </summary>
        IListViewComponent<IGalleryItemViewComponent.InitializationData, IGalleryItemViewComponent> IHomeScreenHomeTabViewComponent.StaffPickItems => StaffPickItems;
        IListViewComponent<IRecentFileItemViewComponent.InitializationData, IRecentFileItemViewComponent> IHomeScreenHomeTabViewComponent.RecentFileItems => RecentFileItems;
        IListViewComponent<IGalleryItemViewComponent.InitializationData, IGalleryItemViewComponent> IHomeScreenHomeTabViewComponent.LikedItems => LikedItems;
        IListViewComponent<IFeaturedItemViewComponent.InitializationData, IFeaturedItemViewComponent> IHomeScreenHomeTabViewComponent.FeaturedItems => FeaturedItems;
        IListViewComponent<ILEGOSetItemViewComponent.InitializationData, ILEGOSetItemViewComponent> IHomeScreenHomeTabViewComponent.LEGOSetItems => LEGOSetItems;

        /// <summary>
        /// Vertical offset of the outer scroll view; setting it also forces the horizontal offset
        /// to 0.
        /// </summary>
        public float ScrollPosition
        {
            get => HomeTabScrollView.scrollOffset.y;
            set => HomeTabScrollView.scrollOffset = new Vector2(0, value);
        }

        /// <summary>
        /// True sets Flex and false sets None, which removes the section from layout rather than
        /// only hiding it.
        /// </summary>
        public bool ShowLikedItems
        {
            get => _showLikedItems;
            set
            {
                _showLikedItems = value;
                LikedItemsRootElement.style.display = _showLikedItems ? DisplayStyle.Flex : DisplayStyle.None;
            }
        }

        public bool ShowStaffPicks
        {
            get => _showStaffPicks;
            set
            {
                _showStaffPicks = value;
                StaffPicksRootElement.style.display = _showStaffPicks ? DisplayStyle.Flex : DisplayStyle.None;
            }
        }

        public bool ShowFeaturedItems
        {
            get => _showFeaturedItems;
            set
            {
                _showFeaturedItems = value;
                FeaturedItemsRootElement.style.display = _showFeaturedItems ? DisplayStyle.Flex : DisplayStyle.None;
            }
        }

        /// <summary>
        /// The tooltip text is refreshed on every set, including when the value is unchanged or set
        /// to false, before the display style changes.
        /// </summary>
        public bool ShowLEGOSetItems
        {
            get => _showLEGOSetItems;
            set
            {
                _showLEGOSetItems = value;
                UpdateBuildLEGOSetHeaderTooltip();
                LEGOSetItemsRootElement.style.display = _showLEGOSetItems ? DisplayStyle.Flex : DisplayStyle.None;
                
            }
        }
        
        /// <summary>
        /// Raised when the matching More button is clicked; with no subscribers the ?.Invoke in the
        /// handlers does nothing.
        /// </summary>
        public event Action ViewMoreStaffPicksButtonPressed;
        public event Action ViewMoreLikedItemsButtonPressed;
        public event Action ViewMoreLEGOSetsButtonPressed;

        public ListViewComponent<IGalleryItemViewComponent.InitializationData, IGalleryItemViewComponent, GalleryItemViewComponent> StaffPickItems { get; }
        public ListViewComponent<IRecentFileItemViewComponent.InitializationData, IRecentFileItemViewComponent, RecentFileItemViewComponent> RecentFileItems { get; }
        public ListViewComponent<IGalleryItemViewComponent.InitializationData, IGalleryItemViewComponent, GalleryItemViewComponent> LikedItems { get; }
        public ListViewComponent<IFeaturedItemViewComponent.InitializationData, IFeaturedItemViewComponent, FeaturedItemViewComponent> FeaturedItems { get; }
        public ListViewComponent<ILEGOSetItemViewComponent.InitializationData, ILEGOSetItemViewComponent, LEGOSetItemViewComponent> LEGOSetItems { get; }

        /// <summary>
        /// One paged scroll-button controller per horizontal section; the tutorial banner gets
        /// none.
        /// </summary>
        public ScrollButtonsViewComponent RecentFilesScrollButtons { get; }
        public ScrollButtonsViewComponent LikesScrollButtons { get; }
        public ScrollButtonsViewComponent FeaturedScrollButtons { get; }
        public ScrollButtonsViewComponent LEGOSetScrollButtons { get; }
        public ScrollButtonsViewComponent StaffPicksScrollButtons { get; }

        /// <summary>
        /// The order of lookups matters: LEGOSetItemsRootElement must be resolved before the header
        /// is searched inside it, and every section root must exist before the list, scroll button
        /// and More button wiring below reads from it.
        /// </summary>
        public HomeScreenHomeTabViewComponent(
            VisualElement rootElement,
            GalleryItemViewComponent.Factory galleryItemFactory,
            RecentFileItemViewComponent.Factory recentItemFactory,
            FeaturedItemViewComponent.Factory featuredItemFactory,
            LEGOSetItemViewComponent.Factory legoSetItemFactory,
            IScrollSettings scrollSettings,
            IBffAccessTokenService tokenService,
            ITooltipService tooltipService)
        {
            _tokenService = tokenService;
            RootElement = rootElement;
            
            StaffPicksRootElement = rootElement.Q<VisualElement>(k_StaffPickRootName);
            LikedItemsRootElement = rootElement.Q<VisualElement>(k_LikeRootName);
            // Kept local because the recent files section is used only to build its list and
            // scroll buttons and has no More button or visibility toggle.
            var recentFileRootElement = rootElement.Q<VisualElement>(k_RecentFileRootName);
            FeaturedItemsRootElement = rootElement.Q<VisualElement>(k_FeaturedRootName);
            LEGOSetItemsRootElement = rootElement.Q<VisualElement>(k_LEGOSetRootName);

            LEGOSetHeaderRootElement = LEGOSetItemsRootElement.Q<VisualElement>(k_LEGOSet_HeaderRootName);
            // The tooltip manipulator is attached once here, but the header's tooltip text stays
            // unset until ShowLEGOSetItems is first assigned.
            LEGOSetHeaderRootElement.AddManipulator(new StudioTooltipManipulator(tooltipService));
            
            // The same galleryItemFactory serves both staff picks and liked items, since both show
            // gallery items.
            StaffPickItems = CreateListViewComponent<IGalleryItemViewComponent.InitializationData, IGalleryItemViewComponent, GalleryItemViewComponent>(StaffPicksRootElement, galleryItemFactory);
            RecentFileItems = CreateListViewComponent<IRecentFileItemViewComponent.InitializationData, IRecentFileItemViewComponent, RecentFileItemViewComponent>(recentFileRootElement, recentItemFactory);
            LikedItems = CreateListViewComponent<IGalleryItemViewComponent.InitializationData, IGalleryItemViewComponent, GalleryItemViewComponent>(LikedItemsRootElement, galleryItemFactory);
            FeaturedItems = CreateListViewComponent<IFeaturedItemViewComponent.InitializationData, IFeaturedItemViewComponent, FeaturedItemViewComponent>(FeaturedItemsRootElement, featuredItemFactory);
            LEGOSetItems = CreateListViewComponent<ILEGOSetItemViewComponent.InitializationData, ILEGOSetItemViewComponent, LEGOSetItemViewComponent>(LEGOSetItemsRootElement, legoSetItemFactory);

            RecentFilesScrollButtons = CreateScrollButtonsViewComponent(recentFileRootElement);
            LikesScrollButtons = CreateScrollButtonsViewComponent(LikedItemsRootElement);
            FeaturedScrollButtons = CreateScrollButtonsViewComponent(FeaturedItemsRootElement);
            LEGOSetScrollButtons = CreateScrollButtonsViewComponent(LEGOSetItemsRootElement);
            StaffPicksScrollButtons = CreateScrollButtonsViewComponent(StaffPicksRootElement);
            
            var tutorialBannerRootElement = rootElement.Q<VisualElement>(k_TutorialBannerRootName);
            TutorialBannerViewComponent = new TutorialBannerViewComponent(tutorialBannerRootElement);
            
            HomeTabScrollView = rootElement.Q<ScrollView>(k_HomeTabScrollViewName);
            HomeTabScrollView.DisallowChildScrolling();
            // The wheel step is copied from the scroll settings once, so later changes to the
            // settings do not reach this view.
            HomeTabScrollView.mouseWheelScrollSize = scrollSettings.ScrollSpeed;
            
            // The click handlers and cursor manipulators are attached once and never removed in
            // this class.
            MoreStaffPicksButton = StaffPicksRootElement.Q<Button>(k_MoreButtonName);
            MoreStaffPicksButton.clicked += HandleMoreStaffPicksButtonClicked;
            MoreStaffPicksButton.AddManipulator( new StudioCursorManipulator(MouseCursorManager.MouseState.Link) );
            
            MoreLikedItemsButton = LikedItemsRootElement.Q<Button>(k_MoreButtonName);
            MoreLikedItemsButton.clicked += HandleMoreLikedItemsButtonClicked;
            MoreLikedItemsButton.AddManipulator( new StudioCursorManipulator(MouseCursorManager.MouseState.Link) );
            
            MoreLEGOSetsButton = LEGOSetItemsRootElement.Q<Button>(k_MoreButtonName);
            MoreLEGOSetsButton.clicked += HandleMoreLEGOSetsButtonClicked;
            MoreLEGOSetsButton.AddManipulator( new StudioCursorManipulator(MouseCursorManager.MouseState.Link) );
        }
        
        /// <summary>
        /// Finds the section's ContentList element and gives it to a new list view together with
        /// the factory. The constraints require the concrete item type to be a toolkit view
        /// component that shows TItemData, and TItemData to be equatable.
        /// </summary>
        private static ListViewComponent<TItemData, TItemAbstract, TItemConcrete> CreateListViewComponent<TItemData, TItemAbstract, TItemConcrete>(VisualElement rootElement, IFactory<TItemData, TItemConcrete> itemFactory)
            where TItemData : IEquatable<TItemData>
            where TItemConcrete : class, TItemAbstract, IToolkitViewComponent, IDataViewComponent<TItemData>
        {
            return new ListViewComponent<TItemData, TItemAbstract, TItemConcrete>(rootElement.Q<VisualElement>(k_ContentListName), itemFactory);
        }
        
        /// <summary>
        /// Collects six elements from one section: its inner scroll view, content list, both arrow
        /// buttons and both hide elements. It builds a controller from them with the same fixed
        /// step and PAGE scroll type for every section.
        /// </summary>
        private static ScrollButtonsViewComponent CreateScrollButtonsViewComponent(VisualElement rootElement)
        {
            var innerScrollView = rootElement.Q<ScrollView>(k_InnerScrollViewName);
            var leftButton = rootElement.Q<Button>(k_ScrollLeftButtonName);
            var leftHiddenElement = rootElement.Q<VisualElement>(k_ScrollLeftHideElementName);
            var rightButton = rootElement.Q<Button>(k_ScrollRightButtonName);
            var rightHiddenElement = rootElement.Q<VisualElement>(k_ScrollRightHideElementName);
            var contentList = rootElement.Q<VisualElement>(k_ContentListName);

            return new ScrollButtonsViewComponent(innerScrollView, contentList, leftButton,  rightButton, leftHiddenElement,  rightHiddenElement, .1f, ScrollButtonsViewComponent.ScrollType.PAGE);
        }
        
        /// <summary>
        /// Each handler only forwards the button click to its public event, so callers subscribe to
        /// the event rather than to the button.
        /// </summary>
        private void HandleMoreStaffPicksButtonClicked()
        {
            ViewMoreStaffPicksButtonPressed?.Invoke();
        }
        
        private void HandleMoreLikedItemsButtonClicked()
        {
            ViewMoreLikedItemsButtonPressed?.Invoke();
        }
        
        private void HandleMoreLEGOSetsButtonClicked()
        {
            ViewMoreLEGOSetsButtonPressed?.Invoke();
        }

        /// <summary>
        /// Called only from the ShowLEGOSetItems setter, so a login change alone does not update
        /// the text until that property is set again.
        /// </summary>
        private void UpdateBuildLEGOSetHeaderTooltip()
        {
            LEGOSetHeaderRootElement.tooltip = _tokenService.IsLoggedIn 
                ? k_BuildLEGOSetHeaderTooltip_LoggedIn 
                : k_BuildLEGOSetHeaderTooltip;
        }
        
        /// <summary>
        /// Zenject placeholder factory: the caller supplies the root VisualElement, and the
        /// container injects the remaining constructor arguments.
        /// </summary>
        public class Factory : PlaceholderFactory<VisualElement, HomeScreenHomeTabViewComponent> { }
    }
}
