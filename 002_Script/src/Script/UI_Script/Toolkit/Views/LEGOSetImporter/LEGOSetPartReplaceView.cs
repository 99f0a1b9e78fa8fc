/*
 * Shows a popup where the user reviews replacements for parts missing from an imported set and
 * then confirms or cancels. The list of replacement items is built over ReplacePartsList.
 * IsLoading drives both the spinner and whether Replace can be clicked. Callers can reveal two
 * rich-text notes: one links each missing sticker ID to the catalog, and one links to a help
 * article about undetermined parts. Replace and Cancel are reported through events, and Cancelled
 * also fires when the popup is closed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Script.Services;
using Studio.Common.Observables;
using Studio.UI;
using Studio.UI.Components;
using Studio.UI.Controls;
using Studio.UI.Handler;
using Studio.UI.Manipulators;
using Studio.UI.Utility;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;

namespace Script.UI_Script.Toolkit.Views.LEGOSetImporter
{
    public class LEGOSetPartReplaceView : PopupView, ILEGOSetPartReplaceView
    {
        [VisualElementReference] public LoadingSpinner LoadingSpinner { get; private set; }
        [VisualElementReference] public Button ReplaceButton { get; private set; }
        [VisualElementReference] public Button CancelButton { get; private set; }
        [VisualElementReference] public VisualElement ReplacePartsList { get; private set; }
        [VisualElementReference] public Label UndeterminedTypePartsNote { get; private set; }
        [VisualElementReference] public Label MissingStickersNotes { get; private set; }
        [VisualElementReference] public ScrollView MissingPartsScrollView { get; private set; }
        public VisualElement RootElement { get; }

        /// <summary>
        /// The catalog base URL goes into {0} and a part ID into {1}. For example, base U and ID
        /// "X1" give "U?P=X1".
        /// </summary>
        private readonly string _priviNexURLToItemFormat = "{0}?P={1}";
        /// <summary>
        /// {0} receives a link opening tag and {1} the closing tags, so only the words
        /// "Undetermined parts" become the clickable link.
        /// </summary>
        private readonly string _undeterminedPartsCopyFormat = "• {0}Undetermined parts{1} are automatically replaced by the system with recent molds";

        private readonly ListViewComponent<IReplacementItemViewComponent.InitializationData, IReplacementItemViewComponent, ReplacementItemViewComponent> _replacementItems;
        private readonly IExternalLinksService _externalLinksService;
        private readonly IURLOpener _urlOpener;

        public LEGOSetPartReplaceView(IViewRoot viewRoot, IShadowRoot shadowRoot, ReplacementItemViewComponent.Factory replacePartViewComponentFactory, IScrollSettings scrollSettings, IExternalLinksService externalLinksService, IURLOpener urlOpener)
            : base(viewRoot, shadowRoot)
        {
            RootElement = VisualElement;
            this.GetVisualElementReferences(RootElement);
            ReplaceButton.clicked += OnClickReplace;
            // Replace stays disabled until IsLoading turns false.
            ReplaceButton.SetEnabled(false);
            CancelButton.clicked += OnClickClose;
            UndeterminedTypePartsNote.style.display = DisplayStyle.None;
            MissingStickersNotes.style.display = DisplayStyle.None;
            _replacementItems = new ListViewComponent<IReplacementItemViewComponent.InitializationData, IReplacementItemViewComponent, ReplacementItemViewComponent>(ReplacePartsList, replacePartViewComponentFactory);
            _urlOpener = urlOpener;
            // The spinner is shown directly here because the ValueChanged handler is subscribed
            // after the initial true value is set, so it would not run for that value.
            IsLoading = new ObservableValue<bool>(true);
            LoadingSpinner.style.display = DisplayStyle.Flex;
            IsLoading.ValueChanged += HandleLoadingStatus;
            MissingPartsScrollView.mouseWheelScrollSize = scrollSettings.ScrollSpeed;
            _externalLinksService = externalLinksService;
            _urlOpener = urlOpener;
        }

        public IListViewComponent<IReplacementItemViewComponent.InitializationData, IReplacementItemViewComponent> Replacements => _replacementItems;

        public IObservableValue<bool> IsLoading { get; set; }
        public event Action ReplacePartsButtonPressed;
        public event Action Cancelled;

        /// <summary>
        /// Makes the sticker note visible and appends one link per ID after the label's current
        /// text.
        /// </summary>
        public void HandleStickers(IReadOnlyList<string> stickerPartIDs)
        {
            MissingStickersNotes.style.display = DisplayStyle.Flex;
            AppendClickableStickerLinks(stickerPartIDs, MissingStickersNotes);
        }

        public void DisplayUndeterminedTypePartsNote()
        {
            _externalLinksService.TryGetExternalLink(ExternalLinkKeyEnum.HelpArticle_UndeterminedTypeParts, out string helpCenterLink);

            UndeterminedTypePartsNote.style.display = DisplayStyle.Flex;
            UndeterminedTypePartsNote.enableRichText = true;
            UndeterminedTypePartsNote.AddManipulator(new StudioCursorManipulator(MouseCursorManager.MouseState.Link));
            UndeterminedTypePartsNote.AddManipulator(new LinkClickManipulator(_urlOpener));
            // Once the cursor and click manipulators are attached, the link tags in the text can
            // be clicked. The URL is whatever the links service returned for the help-article key.
            UndeterminedTypePartsNote.text = string.Format(_undeterminedPartsCopyFormat, VisualElementUtility.FormatLabelLinkOpeningTag(helpCenterLink), "</u></color></link>");
        }
        /// <summary>
        /// Loading shows the spinner and disables Replace. Finishing loading hides the spinner and
        /// enables Replace.
        /// </summary>
        private void HandleLoadingStatus(bool oldValue, bool isLoading)
        {
            if (isLoading)
            {
                LoadingSpinner.style.display = DisplayStyle.Flex;
                ReplaceButton.SetEnabled(false);
            }
            else
            {
                LoadingSpinner.style.display = DisplayStyle.None;
                ReplaceButton.SetEnabled(true);
            }
        }

        private void AppendClickableStickerLinks(IReadOnlyList<string> stickerPartIDs, Label missingStickersLabel)
        {
            StringBuilder stickerClickableLinkBuilder = new StringBuilder();
            int arrayLength = stickerPartIDs.Count;
            // Keeps the label's existing text as a prefix, so the links follow it.
            string tempText = missingStickersLabel.text;
            stickerClickableLinkBuilder.Append(tempText);
            _externalLinksService.TryGetExternalLink(ExternalLinkKeyEnum.PriviNex_Catalog_PartCatalogURL, out string bricLinkPartCatalogURL);

            for (int i = 0; i < arrayLength; i++)
            {
                // Each sticker ID gets its own catalog URL, and the ID itself is the visible link
                // text.
                string missingStickerURL = string.Format(_priviNexURLToItemFormat, bricLinkPartCatalogURL, stickerPartIDs[i]);
                stickerClickableLinkBuilder.Append(VisualElementUtility.FormatLabelLinkOpeningTag(missingStickerURL) + stickerPartIDs[i] + "</u></color></link>");

                // Adds a separator after every ID except the last: " and " before the final ID and
                // ", " elsewhere. Three IDs A, B, C give "A, B and C", two give "A and B", one
                // gives "A", and an empty list leaves the text unchanged.
                if (arrayLength >= 2 && i != arrayLength - 1)
                {
                    string insertCopyBefore = i == arrayLength - 2 ? " and " : ", ";
                    stickerClickableLinkBuilder.Append(insertCopyBefore);
                }
            }

            missingStickersLabel.enableRichText = true;
            missingStickersLabel.AddManipulator(new StudioCursorManipulator(MouseCursorManager.MouseState.Link));
            missingStickersLabel.AddManipulator(new LinkClickManipulator(_urlOpener));

            missingStickersLabel.text = stickerClickableLinkBuilder.ToString();
        }

        /// <summary>
        /// Cancelled is raised before the base close, so listeners react while the view is still
        /// open.
        /// </summary>
        protected override void OnClickClose()
        {
            Cancelled?.Invoke();
            base.OnClickClose();
        }

        void OnClickReplace()
        {
            ReplacePartsButtonPressed?.Invoke();
        }
    }
}
