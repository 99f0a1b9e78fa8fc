/*
 * Shows the details tab for one set on the home screen: labels, an image slide show with a
 * thumbnail strip, instruction links, a virtualized part list and two import buttons. The
 * constructor binds the tagged properties to elements under the root, builds the child list and
 * slide-show components, and attaches link, cursor and tooltip manipulators. Assigning Data
 * redraws every label, the missing-parts notice and the import buttons' enabled state and
 * tooltips. Button clicks are re-raised as the two import events for whoever subscribes.
 */
using System;
using System.Text;
using Script.Services;
using Studio.DataModel.Preferences.DataTypes;
using Studio.UI;
using Studio.UI.Components;
using Studio.UI.Handler;
using Studio.UI.Manipulators;
using Studio.UI.Utility;
using Zenject;
using UnityEngine;
using UnityEngine.UIElements;

namespace Script.UI_Script.Toolkit.Views.HomeScreen
{
    /// <summary>
    /// A view with no behaviour of its own beyond filling elements from Data and forwarding clicks;
    /// the child components it creates own scrolling, sliding and list rendering.
    /// </summary>
    public class HomeScreenLEGOSetDetailsTabViewComponent : IHomeScreenLEGOSetDetailsTabViewComponent
    {
        /// <summary>
        /// Zenject factory: the VisualElement passed to Create becomes the constructor's
        /// rootElement, and the remaining constructor parameters are injected.
        /// </summary>
        public class Factory : PlaceholderFactory<VisualElement, HomeScreenLEGOSetDetailsTabViewComponent>
        {
        }

        private StudioTooltipManipulator _importAsPartsButtonTooltipManipulator;
        private StudioTooltipManipulator _importAsPaletteButtonTooltipManipulator;
        private IExternalLinksService _externalLinksService;
        
        /// <summary>
        /// URL patterns that are formatted later: {0} is a base URL from the external links service
        /// and {1} is the set number or the release year.
        /// </summary>
        private const string k_SetCatalogPageLink = "{0}?S={1}";
        private const string k_YearReleasedSearchLink = "{0}?itemYear={1}&catType=S";
        private const string k_ContentsSearchLinkSets = "{0}?S={1}&viewItemType=S";
        private const string k_ContentsSearchLinkParts = "{0}?S={1}&viewItemType=P";
        private const string k_ContentsSearchLinkMinifigures = "{0}?S={1}&viewItemType=M";

        /// <summary>
        /// In each template the opening link tag comes from the matching URL pattern, and the
        /// literal tail closes the link, color and underline tags around the visible text. With
        /// base URL "U" and set number "N", the item number links to "U?S=N" and shows "N".
        /// </summary>
        public static readonly string ItemNumberTemplate =
            "Item No: " + VisualElementUtility.FormatLabelLinkOpeningTag(k_SetCatalogPageLink) + "{1}</u></color></link>";

        public static readonly string YearReleasedTemplate = VisualElementUtility.FormatLabelLinkOpeningTag(k_YearReleasedSearchLink) + "{1}</u></color></link>";

        /// <summary>
        /// The count templates use {2} for the visible count, so their string.Format calls pass
        /// base URL, set number and count in that order.
        /// </summary>
        public static readonly string SetCountTemplate = VisualElementUtility.FormatLabelLinkOpeningTag(k_ContentsSearchLinkSets) + "{2}</u></color></link> Sets";
        public static readonly string PartCountTemplate = VisualElementUtility.FormatLabelLinkOpeningTag(k_ContentsSearchLinkParts) + "{2}</u></color></link> Parts";
        public static readonly string MinifigureCountTemplate = VisualElementUtility.FormatLabelLinkOpeningTag(k_ContentsSearchLinkMinifigures) + "{2}</u></color></link> Minifigures";

        
        /// <summary>
        /// Every property tagged this way is assigned by GetVisualElementReferences in the
        /// constructor, so these are null until that call has run.
        /// </summary>
        [VisualElementReference]
        public Label ModelNameLabel { get; private set; }

        [VisualElementReference]
        public Label ItemNumberLabel { get; private set; }

        [VisualElementReference]
        public Button ImportAsPartsButton { get; private set; }

        [VisualElementReference]
        public Button ImportAsPaletteButton { get; private set; }

        [VisualElementReference]
        public ScrollView LEGOSetDetailsTabScrollView { get; private set; }

        [VisualElementReference]
        public VisualElement MainModelImage { get; private set; }

        [VisualElementReference]
        public Button MainModelImageScrollRightButton { get; private set; }

        [VisualElementReference]
        public Button MainModelImageScrollLeftButton { get; private set; }

        [VisualElementReference]
        public ScrollView ImageScrollView { get; private set; }

        [VisualElementReference]
        public VisualElement ModelImageList { get; private set; }

        [VisualElementReference]
        public Button ModelImageListScrollRightButton { get; private set; }

        [VisualElementReference]
        public VisualElement ModelImageListScrollRightHideElement { get; private set; }

        [VisualElementReference]
        public Button ModelImageListScrollLeftButton { get; private set; }

        [VisualElementReference]
        public VisualElement ModelImageListScrollLeftHideElement { get; private set; }

        [VisualElementReference]
        public Label YearReleasedLabel { get; private set; }

        [VisualElementReference]
        public Label WeightLabel { get; private set; }

        [VisualElementReference]
        public Label ItemDimensionsLabel { get; private set; }

        [VisualElementReference]
        public Label PartCountLabel { get; private set; }

        [VisualElementReference]
        public VisualElement InstructionList { get; private set; }

        [VisualElementReference]
        public VisualElement PartsListRows { get; private set; }

        [VisualElementReference]
        public VisualElement MissingPartsNotice { get; private set; }

        [VisualElementReference]
        public Label MissingPartsNoticeLabel { get; private set; }



        /// <summary>
        /// Large image that the slide show updates when a thumbnail is chosen or the left/right
        /// buttons are used.
        /// </summary>
        public IDataViewComponent<ImageSlideData> MainModelImageView { get; }

        public ListViewComponent<ImageSlideData, ImageSlideViewComponent, ImageSlideViewComponent> SlideList { get; }
        public ScrollButtonsViewComponent ScrollButtons { get; }

        public ListViewComponent<ImageSlideData, IImageSlideViewComponent, ImageSlideViewComponent> InstructionLinkList { get; }


        /// <summary>
        /// Explicit interface members expose the concrete components under the narrower interface
        /// types, so callers through the interface cannot reach the concrete API.
        /// </summary>
        IListViewComponent<ImageSlideData, IImageSlideViewComponent> IHomeScreenLEGOSetDetailsTabViewComponent.InstructionLinkList => InstructionLinkList;

        public WrappingVirtualListViewComponent<ILEGOSetPartListItemViewComponent, LEGOSetPartListItemViewComponent> PartList { get; }

        IVirtualListViewComponent<ILEGOSetPartListItemViewComponent> IHomeScreenLEGOSetDetailsTabViewComponent.PartList => PartList;

        public SlideShowViewComponent<ImageSlideData, ImageSlideViewComponent> ModelImageSlideShow { get; }

        ISlideShowViewComponent<ImageSlideData> IHomeScreenLEGOSetDetailsTabViewComponent.ModelImageSlideShow => ModelImageSlideShow;

        private IHomeScreenLEGOSetDetailsTabViewComponent.InitializationData _data;
        /// <summary>
        /// Every assignment, even of an equal value, triggers a full UpdateView; there is no
        /// partial update path.
        /// </summary>
        public IHomeScreenLEGOSetDetailsTabViewComponent.InitializationData Data
        {
            get => _data;
            set
            {
                _data = value;
                UpdateView();
            }
        }
        private LEGOSetPartListItemViewComponent.Factory _partListItemFactory;

        public HomeScreenLEGOSetDetailsTabViewComponent(
            VisualElement rootElement,
            ImageSlideViewComponent.Factory imageSlideFactory,
            LEGOSetPartListItemViewComponent.Factory partListItemFactory,
            IScrollSettings scrollSettings,
            ITooltipService tooltipService, 
            IExternalLinksService externalLinksService,
            IURLOpener urlOpener)
        {
            // Has to run first, because every following line reads the tagged element properties.
            VisualElementUtility.GetVisualElementReferences(this, rootElement);
            InstructionLinkList = new ListViewComponent<ImageSlideData, IImageSlideViewComponent, ImageSlideViewComponent>(InstructionList, imageSlideFactory);

            _partListItemFactory = partListItemFactory;
            // One column of rows 92 units tall; the virtual list uses this fixed size to work out
            // which rows are visible inside the outer tab scroll view.
            const float partListItemHeight = 92f;
            IListViewItemSizing partListItemSizing =
                new FixedColumnCountItemSizing(1, partListItemHeight);
            // Part rows are created on demand through CreatePartsListItem rather than from data
            // items, so each row starts blank.
            PartList = new WrappingVirtualListViewComponent<ILEGOSetPartListItemViewComponent, LEGOSetPartListItemViewComponent>(
                LEGOSetDetailsTabScrollView,
                PartsListRows,
                partListItemSizing,
                Vector2.zero,
                CreatePartsListItem);

            // The slide show shares SlideList and MainModelImageView, so thumbnail selection and
            // the main image are driven by one component.
            MainModelImageView = new MainImageViewComponent(MainModelImage);
            SlideList = new ListViewComponent<ImageSlideData, ImageSlideViewComponent, ImageSlideViewComponent>(ModelImageList, imageSlideFactory);
            ModelImageSlideShow = new SlideShowViewComponent<ImageSlideData, ImageSlideViewComponent>(
                MainModelImageView,
                MainModelImage,
                MainModelImageScrollLeftButton,
                MainModelImageScrollRightButton,
                ImageScrollView,
                SlideList);

            ScrollButtons = new ScrollButtonsViewComponent(
                ImageScrollView,
                ModelImageList,
                ModelImageListScrollLeftButton,
                ModelImageListScrollRightButton,
                ModelImageListScrollLeftHideElement,
                ModelImageListScrollRightHideElement,
                0.1f);

            // Clicks go through private handlers so the public events can be raised without
            // exposing the buttons' own clicked delegates.
            ImportAsPartsButton.clicked += HandleClickImportAsPartsButton;
            ImportAsPaletteButton.clicked += HandleClickImportAsPaletteButton;

            LEGOSetDetailsTabScrollView.mouseWheelScrollSize = scrollSettings.ScrollSpeed;
            VisualElementUtility.DisallowChildScrolling(LEGOSetDetailsTabScrollView);

            // Each linked label gets a click manipulator that opens URLs through urlOpener and a
            // cursor manipulator that shows the link cursor while hovering.
            ItemNumberLabel.AddManipulator(new LinkClickManipulator(urlOpener));
            ItemNumberLabel.AddManipulator(new StudioCursorManipulator(MouseCursorManager.MouseState.Link));
            
            YearReleasedLabel.AddManipulator(new LinkClickManipulator(urlOpener));
            YearReleasedLabel.AddManipulator(new StudioCursorManipulator(MouseCursorManager.MouseState.Link));
            
            PartCountLabel.AddManipulator(new LinkClickManipulator(urlOpener));
            PartCountLabel.AddManipulator(new StudioCursorManipulator(MouseCursorManager.MouseState.Link));
            
            // Both tooltips start with the import text; UpdateView swaps in the disabled text
            // whenever Data says import is not allowed.
            _importAsPartsButtonTooltipManipulator = new StudioTooltipManipulator(tooltipService,
                k_ImportAsPartsButtonTooltip, 
                KeyboardShortcutItemT.None, 
                ExternalLinkKeyEnum.None);
            
            _importAsPaletteButtonTooltipManipulator = new StudioTooltipManipulator(tooltipService,
                k_ImportAsPaletteButtonTooltip, 
                KeyboardShortcutItemT.None, 
                ExternalLinkKeyEnum.None);
            
            ImportAsPartsButton.AddManipulator(_importAsPartsButtonTooltipManipulator);
            ImportAsPaletteButton.AddManipulator(_importAsPaletteButtonTooltipManipulator);
            
            // Stored last, but only UpdateView reads it, and that runs only once Data is assigned
            // after construction.
            _externalLinksService = externalLinksService;
        }

        private void HandleClickImportAsPartsButton()
        {
            // Null-conditional invoke, so a click with no subscribers does nothing.
            ImportAsPartsButtonClicked?.Invoke();
        }

        private void HandleClickImportAsPaletteButton()
        {
            ImportAsPaletteButtonClicked?.Invoke();
        }

        public event Action ImportAsPartsButtonClicked;
        public event Action ImportAsPaletteButtonClicked;
        
        /// <summary>
        /// Called by the part list each time it needs another row; the row gets empty
        /// initialization data and is filled elsewhere through the list interface.
        /// </summary>
        private LEGOSetPartListItemViewComponent CreatePartsListItem()
        {
            return _partListItemFactory.Create(new ILEGOSetPartListItemViewComponent.InitializationData());
        }

        public const string WeightTemplate = "{0}g";
        /// <summary>
        /// Dimensions are shown in x, y, z order; for (30, 20, 10) the label reads "30 x 20 x 10
        /// cm".
        /// </summary>
        public const string ItemDimensionsTemplate = "{0} x {1} x {2} cm";

        public const string MissingPartsNoticeTemplate = "{0} parts are not available in Studio. You can replace them when importing this set.";

        private const string k_ImportAsPartsButtonTooltip = "Import this set as loose parts";
        private const string k_ImportAsPaletteButtonTooltip = "Import this set as a palette";
        private const string k_ImportDisabledTooltip = "This set cannot be imported because it contains no parts, or has not yet been inventoried.";
        /// <summary>
        /// Reads Data throughout, so it needs the constructor to have set the labels, tooltip
        /// manipulators and links service.
        /// </summary>
        private void UpdateView()
        {
            // The out value from each lookup is used as the {0} base of a link template, whatever
            // the lookup returns.
            _externalLinksService.TryGetExternalLink(ExternalLinkKeyEnum.PriviNex_Catalog_PartCatalogURL, out string partCatalogURL);
            ModelNameLabel.text = Data.Name;
            ItemNumberLabel.text = string.Format(ItemNumberTemplate, partCatalogURL, Data.SetNumber);
            
            
            _externalLinksService.TryGetExternalLink(ExternalLinkKeyEnum.PriviNex_Catalog_CatalogList, out string catalogListURL);
        
            YearReleasedLabel.text = string.Format(YearReleasedTemplate, catalogListURL, Data.YearReleased);
            WeightLabel.text = string.Format(WeightTemplate, Data.WeightInGrams);
            ItemDimensionsLabel.text = string.Format(ItemDimensionsTemplate, Data.DimensionsInCm.x, Data.DimensionsInCm.y, Data.DimensionsInCm.z);

            // The notice is shown only for a positive count; when hidden its label keeps whatever
            // text it last had.
            bool showNotInStudioMessage = _data.LotCountNotInStudio > 0;
            MissingPartsNotice.style.display = showNotInStudioMessage ? DisplayStyle.Flex : DisplayStyle.None;
            if (showNotInStudioMessage)
            {
                MissingPartsNoticeLabel.text = string.Format(MissingPartsNoticeTemplate, _data.LotCountNotInStudio);
            }
            

            // Builds one line per nonzero count. With SetCount 0, PartCount 250 and
            // MinifigureCount 3, it yields a "250 Parts" line and a "3 Minifigures" line, each
            // linking to the contents search for that item type.
            StringBuilder sb = new StringBuilder();
            
            _externalLinksService.TryGetExternalLink(ExternalLinkKeyEnum.PriviNex_Catalog_ContentsSearch, out string catalogContentsKeyURL);

            
            if (_data.SetCount > 0)
            {
                sb.AppendLine(string.Format(SetCountTemplate, catalogContentsKeyURL, _data.SetNumber, _data.SetCount));
            }

            if (_data.PartCount > 0)
            {
                sb.AppendLine(string.Format(PartCountTemplate, catalogContentsKeyURL, _data.SetNumber, _data.PartCount));
            }

            if (_data.MinifigureCount > 0)
            {
                sb.AppendLine(string.Format(MinifigureCountTemplate, catalogContentsKeyURL, _data.SetNumber, _data.MinifigureCount));
            }
            
            // Trim drops the newline after the last line; with all three counts at zero the label
            // becomes empty.
            PartCountLabel.text = sb.ToString().Trim();

            // Enabling and tooltip text follow the same EnableImport flag, so a disabled button
            // always explains why it cannot be used.
            ImportAsPaletteButton.SetEnabled(_data.EnableImport);
            ImportAsPartsButton.SetEnabled(_data.EnableImport);

            _importAsPartsButtonTooltipManipulator.TooltipText = _data.EnableImport
                ? k_ImportAsPartsButtonTooltip
                : k_ImportDisabledTooltip;
            _importAsPaletteButtonTooltipManipulator.TooltipText = _data.EnableImport
                ? k_ImportAsPaletteButtonTooltip
                : k_ImportDisabledTooltip;
        }
    }
}
