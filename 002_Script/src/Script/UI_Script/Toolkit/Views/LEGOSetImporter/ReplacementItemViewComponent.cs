/*
 * Drives one row of a part-replacement list: it shows a part that is missing and the part chosen
 * to replace it, and lets the user pick another replacement from a dropdown. Setting Data runs
 * UpdateUI, which fills the labels, tooltips and link behaviour at once, then loads both images
 * asynchronously. Each refresh cancels the previous image loads, so a slow earlier load cannot
 * overwrite newer content. Picking an option writes it back into the stored data, refreshes the
 * row and publishes the choice through SelectedReplacement, with the two placeholder choices
 * published as null.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using Script.Services;
using Script.Supports;
using Studio.Common.Observables;
using Studio.DataModel.Preferences.DataTypes;
using Studio.UI;
using Studio.UI.Controls;
using Studio.UI.Dropdown;
using Studio.UI.Utility;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;

namespace Script.UI_Script.Toolkit.Views.LEGOSetImporter
{
    public class ReplacementItemViewComponent : IReplacementItemViewComponent
    {
        /// <summary>
        /// USS classes toggled on the image elements to show a placeholder state instead of a
        /// thumbnail; each image load clears all three before setting at most one.
        /// </summary>
        public const string NoReplacementImageClassName = "replace-part-item__image--no-replacement";
        public const string SkipReplacementImageClassName = "replace-part-item__image--skip-replacement";
        public const string NoImageForPartClassName = "replace-part-item__image--none";

        private readonly IPartDesignerService _partDesignerService;
        private readonly IReplacePartsDropdown.Factory _replacePartsDropdownViewFactory;
        private readonly IThumbnailGenerator _thumbnailGenerator;
        private readonly ITooltipService _tooltipService;
        private readonly IWebCache<Texture2D> _webCache;
        private readonly IURLOpener _urlOpener;
        /// <summary>
        /// Pixel width and height of the replacement thumbnails passed to the thumbnail generator,
        /// 80 by 60.
        /// </summary>
        private readonly Vector2Int _thumbnailSize = new Vector2Int(80, 60);

        private IReplacementItemViewComponent.InitializationData _data;
        private StudioTooltipManipulator _missingPartDescriptionTooltipManipulator;
        /// <summary>
        /// The two cursor manipulators are never added to an element here;
        /// UpdateTooltipAndCursorManipulator assigns their target only while the label carries a
        /// link.
        /// </summary>
        private StudioCursorManipulator _missingPartIDCursorLinkManipulator;
        private StudioTooltipManipulator _missingPartIDTooltipManipulator;
        private StudioTooltipManipulator _replacementPartDescriptionTooltipManipulator;
        private StudioCursorManipulator _replacementPartIDCursorLinkManipulator;
        private StudioTooltipManipulator _replacementPartIDTooltipManipulator;

        /// <summary>
        /// Replaced on every UpdateUI so that only the newest image loads may write to the image
        /// elements.
        /// </summary>
        private CancellationTokenSource _fetchImagesCancellationTokenSource;

        #region Visual element references
        [VisualElementReference] public VisualElement MissingPartContainer {get; private set;}
        [VisualElementReference] public LoadingSpinner MissingPartLoadingSpinner {get; private set;}
        [VisualElementReference] public Label MissingPartID {get; private set;}
        [VisualElementReference] public Label MissingPartDescription {get; private set;}
        [VisualElementReference] public VisualElement MissingPartImage {get; private set;}
        [VisualElementReference] public VisualElement ReplacementPartContainer {get; private set;}
        [VisualElementReference] public LoadingSpinner ReplacementPartLoadingSpinner {get; private set;}
        [VisualElementReference] public Label ReplacementPartID {get; private set;}
        [VisualElementReference] public Label ReplacementPartDescription {get; private set;}
        [VisualElementReference] public VisualElement ReplacementPartImage {get; private set;}
        [VisualElementReference] public VisualElement CustomPartBadge {get; private set;}

        #endregion

        #region IReplacementItemViewComponent properties

        public IReplacementItemViewComponent.InitializationData Data
        {
            get => _data;
            // Assigning runs a full refresh, including restarting both image loads.
            set
            {
                _data = value;
                UpdateUI();
            }
        }

        /// <summary>
        /// Holds the user's chosen replacement, or null when the choice is skip or no suggestion.
        /// </summary>
        public IObservableValue<PartItemData?> SelectedReplacement { get; }
        public VisualElement RootElement { get; }
        public IReplacePartsDropdown ReplacementOptionsDropdownView { get; private set; }

        #endregion

        #region contructor/destructor

        public ReplacementItemViewComponent(
            VisualElement rootElement,
            IReplacementItemViewComponent.InitializationData data,
            ITooltipService tooltipService,
            IPartDesignerService partDesignerService,
            IThumbnailGenerator thumbnailGenerator,
            IReplacePartsDropdown.Factory replacePartsDropdownViewFactory,
            IWebCache<Texture2D> webCache,
            IURLOpener urlOpener
            )
        {
            RootElement = rootElement;
            _tooltipService = tooltipService;
            _partDesignerService = partDesignerService;
            _thumbnailGenerator = thumbnailGenerator;
            _replacePartsDropdownViewFactory = replacePartsDropdownViewFactory;
            _webCache = webCache;
            _urlOpener = urlOpener;
            _fetchImagesCancellationTokenSource = new CancellationTokenSource();
            // Must run first: it fills the element properties that every following line
            // dereferences.
            VisualElementUtility.GetVisualElementReferences(this, RootElement);
            // Images start hidden and spinners shown until the async loads decide what to display.
            ReplacementPartImage.style.display = DisplayStyle.None;
            MissingPartImage.style.display = DisplayStyle.None;
            MissingPartLoadingSpinner.style.display = DisplayStyle.Flex;
            ReplacementPartLoadingSpinner.style.display = DisplayStyle.Flex;
            // Needs to run before Data is assigned, because UpdateUI writes TooltipText on these
            // manipulators.
            InitializeManipulators();
            Data = data;
            ReplacementPartContainer.RegisterCallback<ClickEvent>(OnClickReplacementPartContainer);
            SelectedReplacement = new ObservableValue<PartItemData?>();
            // Seeded without notification so observers see no change event for the initial state;
            // a null replacement stays null here even though the row displays a placeholder.
            SelectedReplacement.SetValueWithoutNotify(data.ReplacementPart);
        }

        public void Dispose()
        {
            // Stops pending image loads so they do not touch the elements after disposal.
            _fetchImagesCancellationTokenSource.Cancel();
            // Hides any open dropdown without returning focus to this row.
            ReplacementOptionsDropdownView?.Hide(false);
            ReplacementOptionsDropdownView = null;
        }

        #endregion

        #region private functions

        private void InitializeManipulators()
        {
            _missingPartIDTooltipManipulator = new StudioTooltipManipulator(_tooltipService);
            MissingPartID.AddManipulator(_missingPartIDTooltipManipulator);
            _missingPartDescriptionTooltipManipulator = new StudioTooltipManipulator(_tooltipService);
            MissingPartDescription.AddManipulator(_missingPartDescriptionTooltipManipulator);
            _missingPartIDCursorLinkManipulator = new StudioCursorManipulator(MouseCursorManager.MouseState.Link);

            _replacementPartIDTooltipManipulator = new StudioTooltipManipulator(_tooltipService);
            ReplacementPartID.AddManipulator(_replacementPartIDTooltipManipulator);
            _replacementPartDescriptionTooltipManipulator = new StudioTooltipManipulator(_tooltipService);
            ReplacementPartDescription.AddManipulator(_replacementPartDescriptionTooltipManipulator);
            _replacementPartIDCursorLinkManipulator = new StudioCursorManipulator(MouseCursorManager.MouseState.Link);
        }

        private void UpdateUI()
        {
            // Cancelling the old source makes in-flight loads bail out after their await instead
            // of applying stale images.
            _fetchImagesCancellationTokenSource?.Cancel();
            _fetchImagesCancellationTokenSource?.Dispose();
            _fetchImagesCancellationTokenSource = new CancellationTokenSource();
            UpdateMissingPartVisualElements(_data.MissingPart, _fetchImagesCancellationTokenSource.Token);
            UpdateReplacementPartVisualElements(_data.ReplacementPart, _fetchImagesCancellationTokenSource.Token);
        }

        private void UpdateReplacementPartVisualElements(PartItemData? replacement, CancellationToken cancellationToken)
        {
            // A null replacement is shown as a placeholder: with, say, 3 suggestions it becomes
            // SkipReplacingPart, and with 0 it becomes NoSuggestedReplacementData.
            var replacementPart = replacement ?? (_data.SuggestedReplacements.Length > 0 ? PartItemData.SkipReplacingPart : PartItemData.NoSuggestedReplacementData); 
            UpdateReplacementPartText(replacementPart);
            UpdateCustomPartBadge(replacementPart);
            // Fire-and-forget; the token is the only way this load is stopped or ignored later.
            UpdateReplacementPartVisualElementsAsync(replacementPart, ReplacementPartImage, ReplacementPartLoadingSpinner, cancellationToken).Forget();
        }

        private void UpdateCustomPartBadge(PartItemData replacementPart)
        {
            CustomPartBadge.style.display = replacementPart.IsCustomPart ? DisplayStyle.Flex : DisplayStyle.None;
        }

        private void UpdateReplacementPartText(PartItemData replacementPart)
        {
            // Custom parts show their LDraw file name minus its last four characters, so a
            // 10-character name shows its first 6; the name must have at least four characters for
            // Substring to succeed.
            var fileName = replacementPart.IsCustomPart ? 
                replacementPart.LDrawFileName.Substring(0, replacementPart.LDrawFileName.Length -4) : 
                replacementPart.ID;
            ReplacementPartID.text = fileName;
            UpdateTooltipAndCursorManipulator(_replacementPartIDTooltipManipulator, 
                _replacementPartIDCursorLinkManipulator, 
                ReplacementPartID, 
                fileName, 
                replacementPart.CatalogURL);
            ReplacementPartDescription.text = replacementPart.Description;
            _replacementPartDescriptionTooltipManipulator.TooltipText = replacementPart.Description;
        }
        
        private void UpdateMissingPartVisualElements(PartItemData missingPart, CancellationToken cancellationToken)
        {
            MissingPartID.text = missingPart.ID;
            UpdateTooltipAndCursorManipulator(_missingPartIDTooltipManipulator, 
                _missingPartIDCursorLinkManipulator, 
                MissingPartID, 
                missingPart.ID, 
                missingPart.CatalogURL);
            
            MissingPartDescription.text = missingPart.Description;
            _missingPartDescriptionTooltipManipulator.TooltipText = missingPart.Description;
            // Fire-and-forget like the replacement image, sharing the same token.
            UpdateMissingPartVisualElementsAsync(missingPart, MissingPartImage, MissingPartLoadingSpinner, cancellationToken).Forget();

        }

        /// <summary>
        /// Turns the ID label into a clickable link when a catalog URL exists, and back into plain
        /// text otherwise; the tooltip always shows the plain ID.
        /// </summary>
        private void UpdateTooltipAndCursorManipulator(StudioTooltipManipulator tooltipManipulator, StudioCursorManipulator cursorManipulator, Label partID,  string tooltipText, string url)
        {
            tooltipManipulator.TooltipText = tooltipText;
            if (!string.IsNullOrEmpty(url))
            {
                // Attaching the cursor manipulator to the label shows the link cursor on hover; a
                // null target detaches it.
                cursorManipulator.target = partID;
                partID.RegisterCallback<ClickEvent, string>(OnClickPartID, url);
                // The visible text becomes rich-text link markup around the ID, closing the
                // underline, colour and link tags in that order.
                partID.text = $"{VisualElementUtility.FormatLabelLinkOpeningTag(url)}{tooltipText}</u></color></link>";
            }
            else
            {
                cursorManipulator.target = null;
                // Removes the click handler left over from a previous part that had a URL.
                partID.UnregisterCallback<ClickEvent, string>(OnClickPartID);
                partID.text = tooltipText;
            }
        }

        private async UniTaskVoid UpdateReplacementPartVisualElementsAsync(
            PartItemData partItemData,
            VisualElement imageElement,
            LoadingSpinner loadingSpinner,
            CancellationToken cancellationToken)
        {
            // Clears every placeholder class and the old image first so that no state from the
            // previous part remains visible.
            VisualElementUtility.SetContainsClass(imageElement, SkipReplacementImageClassName, false);
            VisualElementUtility.SetContainsClass(imageElement, NoReplacementImageClassName, false);
            VisualElementUtility.SetContainsClass(imageElement, NoImageForPartClassName, false);

            imageElement.style.backgroundImage = StyleKeyword.Null;

            // Both placeholder values are handled synchronously, with no thumbnail request and the
            // spinner hidden.
            if (partItemData.Equals(PartItemData.SkipReplacingPart))
            {
                VisualElementUtility.SetContainsClass(imageElement, SkipReplacementImageClassName, true);
                imageElement.style.display = DisplayStyle.Flex;
                loadingSpinner.style.display = DisplayStyle.None;
                return;
            }
            if (partItemData.Equals(PartItemData.NoSuggestedReplacementData))
            {
                VisualElementUtility.SetContainsClass(imageElement, NoReplacementImageClassName, true);
                imageElement.style.display = DisplayStyle.Flex;
                loadingSpinner.style.display = DisplayStyle.None;
                return;
            }

            // Renders or fetches a thumbnail of the part's LDraw file in its preview colour,
            // padded to 80 by 60.
            var thumbnail = await _thumbnailGenerator.GetOrGenerateThumbnail(
                fileName: partItemData.LDrawFileName,
                ldCfgCodeOverride: partItemData.LDrawColorCodeForPreview,
                cancellationToken: cancellationToken,
                width: _thumbnailSize.x,
                height: _thumbnailSize.y,
                forcePadding: true);
            // A newer refresh or Dispose has cancelled this load, so its result is dropped and the
            // newer load owns the elements.
            if (cancellationToken.IsCancellationRequested)
            {
                return;
            }

            // A missing thumbnail falls back to the no-image placeholder rather than leaving the
            // spinner spinning.
            if (thumbnail == null)
            {
                VisualElementUtility.SetContainsClass(imageElement, NoImageForPartClassName, true);
            }
            else
            {
                imageElement.style.backgroundImage = new StyleBackground(thumbnail);
            }

            imageElement.style.display = DisplayStyle.Flex;
            loadingSpinner.style.display = DisplayStyle.None;
        }

        /// <summary>
        /// Shows the missing part's image from its ImageURL, treating null and empty differently
        /// from a real URL.
        /// </summary>
        private async UniTaskVoid UpdateMissingPartVisualElementsAsync(PartItemData partItemData, VisualElement imageElement, LoadingSpinner loadingSpinner, CancellationToken cancellationToken)
        {
            VisualElementUtility.SetContainsClass(imageElement, SkipReplacementImageClassName, false);
            VisualElementUtility.SetContainsClass(imageElement, NoReplacementImageClassName, false);
            VisualElementUtility.SetContainsClass(imageElement, NoImageForPartClassName, false);

            imageElement.style.backgroundImage = StyleKeyword.Null;
            switch (partItemData.ImageURL)
            {
                // Null means the URL is not known yet, so the spinner stays up and the image
                // hidden until a later Data assignment supplies it.
                case null:
                    imageElement.style.display = DisplayStyle.None;
                    loadingSpinner.style.display = DisplayStyle.Flex;
                    break;

                // An empty string means the part has no image at all, shown as the no-image
                // placeholder.
                case "":
                    VisualElementUtility.SetContainsClass(imageElement, NoImageForPartClassName, true);
                    imageElement.style.display = DisplayStyle.Flex;
                    loadingSpinner.style.display = DisplayStyle.None;
                    break;
                
                default:
                {
                    // The download receives no token; cancellation is checked only once it
                    // finishes.
                    var thumbnail = await _webCache.GetOrDownload(partItemData.ImageURL);
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return;
                    }

                    if (thumbnail == null)
                    {
                        VisualElementUtility.SetContainsClass(imageElement, NoImageForPartClassName, true);
                    }
                    else
                    {
                        imageElement.style.backgroundImage = new StyleBackground(thumbnail);
                    }

                    imageElement.style.display = DisplayStyle.Flex;
                    loadingSpinner.style.display = DisplayStyle.None;
                    break;
                }
            }
        }
        
        /// <summary>
        /// Opens the options dropdown under the replacement container, creating it on first use or
        /// again after it was closed.
        /// </summary>
        private void OnClickReplacementPartContainer(ClickEvent clickEvent)
        {
            if (ReplacementOptionsDropdownView == null)
            {
                // The dropdown receives the suggestions and all custom parts held in the current
                // data.
                var initializationData = new IReplacePartsDropdown.InitializationData
                {
                    SuggestedReplacements = _data.SuggestedReplacements,
                    AllCustomParts = _data.AllCustomParts
                };
                ReplacementOptionsDropdownView = _replacePartsDropdownViewFactory.Create(initializationData);
                ReplacementOptionsDropdownView.OpenPartDesigner += OnClickCreateCustomParts;
                ReplacementOptionsDropdownView.ReplacementOptionSelected += OnClickReplacementPart;
            }

            ReplacementOptionsDropdownView.Closed += HandleDropdownHidden;
            // worldBound positions the dropdown relative to the container in panel coordinates.
            ReplacementOptionsDropdownView.DropDown(ReplacementPartContainer.worldBound);
            // Stops the click from bubbling to ancestors once it has opened the dropdown.
            clickEvent.StopPropagation();
        }

        /// <summary>
        /// Runs when the dropdown closes; clearing the reference makes the next click build a fresh
        /// dropdown.
        /// </summary>
        private void HandleDropdownHidden(bool giveFocusBack)
        {
            if (giveFocusBack)
            {
                ReplacementPartContainer.Focus();
            }
            ReplacementOptionsDropdownView = null;
        }
        
        private void OnClickReplacementPart(PartItemData selectedPart)
        {
            // Stored in the data so a later UpdateUI keeps showing this selection.
            _data.ReplacementPart = selectedPart;
            // The row refreshes before observers are notified, so they see an already updated
            // view.
            UpdateUI();
            
            // Placeholder choices map to null so consumers get either a real part or nothing.
            SelectedReplacement.Value =
                selectedPart.Equals(PartItemData.SkipReplacingPart) || selectedPart.Equals(PartItemData.NoSuggestedReplacementData)
                    ? null
                    : selectedPart;
        }
        
        private void OnClickPartID(ClickEvent clickEvent, string url)
        {
            // Stops the click from reaching any other handler, so clicking the ID only opens its
            // catalog page.
            clickEvent.StopImmediatePropagation();
            _urlOpener.OpenURL(url);
        }
        
        private void OnClickCreateCustomParts()
        {
            _partDesignerService.OpenPartDesigner();
        }
        #endregion

        /// <summary>
        /// Zenject factory whose Create takes the row's InitializationData as its runtime argument.
        /// </summary>
        public class Factory : PlaceholderFactory<IReplacementItemViewComponent.InitializationData, ReplacementItemViewComponent>
        {
        }
    }
}
