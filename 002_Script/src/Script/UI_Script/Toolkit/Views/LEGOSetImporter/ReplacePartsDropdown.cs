/*
 * Builds a dropdown of replacement choices for one part, split into a standard list and a custom
 * list, and reports the user's choice through events. The lists are built once, on the first
 * DropDown call, and reused on later openings. Each opening replaces the cancellation token
 * source, and hiding the container cancels it and sets it to null. While open, scroll and geometry
 * changes start image loading only for items whose bounds overlap the scroll view. Choosing a part
 * or a skip entry hides the dropdown and raises ReplacementOptionSelected; the create-custom-parts
 * link hides it and raises OpenPartDesigner.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.UI.Controls;
using Studio.UI.Dropdown;
using Studio.UI.Utility;
using UnityEngine;
using UnityEngine.UIElements;

namespace Script.UI_Script.Toolkit.Views.LEGOSetImporter
{
    /// <summary>
    ///  Dropdown that allows the user to select which replacement part they want for a particular part
    /// </summary>
    public class ReplacePartsDropdown : CustomDropdownBase, IReplacePartsDropdown
    {
#pragma warning disable IDE0044, CS0649

        [VisualElementReference]
        public VisualElement StandardPartsList { get; private set; }
        [VisualElementReference]
        public VisualElement CustomPartsList { get; private set; }

        [VisualElementReference]
        public VisualElement SkipReplacement { get; private set; }

        [VisualElementReference]
        public VisualElement NoReplacement { get; private set; }

        [VisualElementReference]
        public VisualElement SkipCustomReplacement { get; private set; }

        [VisualElementReference]
        public VisualElement NoCustomPartsMessage { get; private set; }

        [VisualElementReference]
        public Label CreateCustomPartsLink { get; private set; }

        public event Action OpenPartDesigner;

        public event Action<PartItemData> ReplacementOptionSelected;

        /// <summary>
        /// Keyed by each item's root element so the visibility check can compare that element's
        /// bounds with the scroll view; CreateReplacementOptions fills it, and Dictionary.Add
        /// throws if the same root element is added twice.
        /// </summary>
        public Dictionary<VisualElement, PartItemViewComponent> StandardPartsReplacementItemViewComponents { get; set; } = new Dictionary<VisualElement, PartItemViewComponent>();

        public Dictionary<VisualElement, PartItemViewComponent> CustomPartsReplacementItemViewComponents { get; set; } = new Dictionary<VisualElement, PartItemViewComponent>();

        private readonly PartItemViewComponent.Factory _partItemViewFactory;
        
        // These are the replacements that were pre-filled.
        private readonly PartItemData[] _suggestedReplacements;
        /// <summary>
        /// Every available custom part; any that also appear among the suggestions are listed only
        /// once, matched by LDrawFileName.
        /// </summary>
        private readonly PartItemData[] _customParts;
        
        /// <summary>
        /// Scopes the image loads of one opening: replaced in DropDown, and cancelled, disposed and
        /// set to null in HandleContainerHide, so readers must allow for null.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        
        private IReplacePartsDropdown.InitializationData _initializationData;

        /// <summary>
        /// Without this flag, each opening would append another full set of items and register the
        /// skip and link click callbacks again.
        /// </summary>
        private bool _isMenuInitialized;

        public ReplacePartsDropdown(
            VisualElement rootElement,
            PartItemViewComponent.Factory partItemViewFactory,
            CustomDropdownContainer.Factory containerFactory,
            IReplacePartsDropdown.InitializationData initializationData 
        ) : base(rootElement, containerFactory)
        {
            this.GetVisualElementReferences(RootElement);
            _suggestedReplacements = initializationData.SuggestedReplacements;
            _customParts = initializationData.AllCustomParts;
            _partItemViewFactory = partItemViewFactory;
            _cancellationTokenSource = new CancellationTokenSource();
        }

        private void OnChangedGeometry(GeometryChangedEvent evt)
        {
            // After the dropdown hides, the source is null, so this falls back to
            // CancellationToken.None, which is never cancelled and lets the visibility check run.
            CheckScrollViewItemVisibility(_cancellationTokenSource?.Token ?? CancellationToken.None);
        }
        
        private void InitializeReplacementOptionsMenu()
        {
            BuildStandardPartsReplacements();
            BuildCustomPartsReplacements();
        }

        private void BuildStandardPartsReplacements()
        {
            // This counts every suggestion, custom ones included. For example, with two
            // suggestions that are both custom, the skip entry is shown but StandardPartsList gets
            // no items.
            var hasSuggestedStandardParts = _suggestedReplacements.Length > 0;
            SkipReplacement.style.display = hasSuggestedStandardParts ? DisplayStyle.Flex : DisplayStyle.None;
            var loadingSpinner = SkipReplacement.Q<LoadingSpinner>();
            loadingSpinner.style.display = DisplayStyle.None;
            NoReplacement.style.display = hasSuggestedStandardParts ? DisplayStyle.None : DisplayStyle.Flex;
            NoReplacement.Q<LoadingSpinner>().style.display = DisplayStyle.None;
            
            if (hasSuggestedStandardParts)
            {
                // Add standard parts first.
                foreach (var partData in _suggestedReplacements)
                {
                    if (!partData.IsCustomPart)
                    {
                        CreateReplacementOptions(StandardPartsList, partData, StandardPartsReplacementItemViewComponents);
                    }
                }
                
                // Add in the skip listing
                SkipReplacement.RegisterCallback<ClickEvent>(_ => OnClickReplacementPart(PartItemData.SkipReplacingPart));
            }
            else
            {
                // With no suggestions at all, the only standard-side choice reports
                // NoSuggestedReplacementData rather than a part.
                NoReplacement.RegisterCallback<ClickEvent>(_ => OnClickReplacementPart(PartItemData.NoSuggestedReplacementData));
            }

        }

        private void ScrollViewChanged(float a)
        {
            // Uses the token of the current opening, so hiding or reopening cancels image loads
            // started from scrolling.
            CheckScrollViewItemVisibility(_cancellationTokenSource.Token);
        }

        // Checks if an item is currently in the visible space in the dropdowns scroll view, and initializes the image for the part if it is.
        private void CheckScrollViewItemVisibility(CancellationToken cancellationToken)
        {
            // Skips all work once the opening that owns the token has ended.
            if (cancellationToken.IsCancellationRequested)
                return;
            foreach (var (rootElement, partItemViewComponent) in StandardPartsReplacementItemViewComponents)
            {
                // Overlapping world rectangles mean the item is at least partly inside the visible
                // scroll area. For example, an item whose top edge is 5 pixels above the scroll
                // view's bottom counts as visible.
                if (Container.ScrollView.worldBound.Overlaps(rootElement.worldBound))
                {
                    // Fire-and-forget: the check runs on every scroll step, so InitializeImage can
                    // be called many times for the same item.
                    partItemViewComponent?.InitializeImage(cancellationToken).Forget();
                }
            }

            foreach (var (rootElement, partItemViewComponent) in CustomPartsReplacementItemViewComponents)
            {
                if (Container.ScrollView.worldBound.Overlaps(rootElement.worldBound))
                {
                    partItemViewComponent?.InitializeImage(cancellationToken).Forget();
                }
            }
        }

        private void BuildCustomPartsReplacements()
        {
            var loadingSpinner = SkipCustomReplacement.Q<LoadingSpinner>();
            loadingSpinner.style.display = DisplayStyle.None;
            // Custom suggestions are shown only when the full custom list is non-empty; otherwise
            // the no-custom-parts message replaces the whole section.
            if (_customParts.Length > 0)
            {
                // For example, if the suggestions include custom a.dat and _customParts holds
                // a.dat and b.dat, the list shows a.dat then b.dat, with a.dat only once.
                var addedSuggestedCustomParts = new HashSet<string>();
                // Add suggested parts first.
                foreach (var partData in _suggestedReplacements)
                {
                    if (partData.IsCustomPart)
                    {
                        CreateReplacementOptions(CustomPartsList, partData, CustomPartsReplacementItemViewComponents);
                        addedSuggestedCustomParts.Add(partData.LDrawFileName);
                    }
                }

                // Add the rest of the custom parts.
                foreach (var partData in _customParts)
                {
                    if (!addedSuggestedCustomParts.Contains(partData.LDrawFileName))
                    {
                        CreateReplacementOptions(CustomPartsList, partData, CustomPartsReplacementItemViewComponents);
                    }
                }

                SkipCustomReplacement.style.display = DisplayStyle.Flex;
                NoCustomPartsMessage.style.display = DisplayStyle.None;
                SkipCustomReplacement.RegisterCallback<ClickEvent>(_ => OnClickReplacementPart(PartItemData.SkipReplacingPart));
            }
            else
            {
                // If no custom parts were found, show the message to the user.
                SkipCustomReplacement.style.display = DisplayStyle.None;
                NoCustomPartsMessage.style.display = DisplayStyle.Flex;
                // Gives the link label the link mouse state while it is hovered.
                var cursorManipulator = new StudioCursorManipulator(MouseCursorManager.MouseState.Link, false);
                CreateCustomPartsLink.AddManipulator(cursorManipulator);
                CreateCustomPartsLink.RegisterCallback<ClickEvent>(OnClickCreateCustomPartsLink);
            }
        }

        private void CreateReplacementOptions(VisualElement rootElement, PartItemData partData, Dictionary<VisualElement, PartItemViewComponent> replacementItemViewComponents)
        {
            var replacementPart = _partItemViewFactory.Create(partData);
            // The lambda captures this item's partData, so selecting the item reports that exact
            // data.
            replacementPart.Selected += () => OnClickReplacementPart(partData);
            rootElement.contentContainer.Add(replacementPart.RootElement);
            replacementItemViewComponents.Add(replacementPart.RootElement, replacementPart);
        }

        /// <summary>
        /// Hides the dropdown and calls the <b>ReplacementOptionSelected</b> event with the new selected replacement part.
        /// </summary>
        /// <param name="replacement"></param>
        private void OnClickReplacementPart(PartItemData replacement)
        {
            // Hides before notifying, so subscribers react with the dropdown already closed. The
            // same order is used for the link below.
            Hide(false);
            
            // Notify the screen part, it now has to replace the data with this.
            ReplacementOptionSelected?.Invoke(replacement);
        }

        /// <summary>
        /// Hide the dropdown and call the <b>OpenPartDesigner</b> event allowing screen being the dropdown to open Part Designer.
        /// </summary>
        /// <param name="evt"></param>
        private void OnClickCreateCustomPartsLink(ClickEvent evt)
        {
            Hide(false);
            
            // Notify the screen being the dropdown to open the Part Designer.
            OpenPartDesigner?.Invoke();
        }

        public override void DropDown(Rect position)
        {
            // Builds the lists lazily, so the option elements are only created when the dropdown
            // is first opened.
            if (!_isMenuInitialized)
            {
                InitializeReplacementOptionsMenu();
                _isMenuInitialized = true;
            }
            // Cancels image loads left over from the previous opening before a new token is
            // issued; the null checks cover a source already cleared by a hide.
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource?.Dispose();
            _cancellationTokenSource = new CancellationTokenSource();
            base.DropDown(position);
            Container.ScrollView.Add(RootElement);
            // From here on, scrolling and layout changes run the visibility check, so images load
            // only as items come into view.
            Container.ScrollView.verticalScroller.valueChanged += ScrollViewChanged;
            Container.ScrollView.RegisterCallback<GeometryChangedEvent>(OnChangedGeometry);
        }

        protected override void HandleContainerHide(bool giveFocusBack)
        {
            // Stops pending image loads; setting the field to null makes OnChangedGeometry fall
            // back to an uncancelled token until the next DropDown.
            _cancellationTokenSource?.Cancel();
            _cancellationTokenSource?.Dispose();
            _cancellationTokenSource = null;
            base.HandleContainerHide(giveFocusBack);
        }
    }
}
