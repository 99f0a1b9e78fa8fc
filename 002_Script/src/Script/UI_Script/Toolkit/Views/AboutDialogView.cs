/*
 * Shows an about dialog with the version and clickable text links. Each placeholder link string is
 * turned into an external link key, and the URL the links service returns for that key is opened.
 * The constructor binds the marked element properties first, since every later step reads them. It
 * then wires the button and every label under Content so that clicks reach OpenLink, with this
 * view acting as the labels' link handler. An unknown placeholder, or a key the service has no URL
 * for, only logs a warning.
 */
using System.Linq;
using Script.Services;
using Studio.UI;
using Studio.UI.Handler;
using Studio.UI.Manipulators;
using Studio.UI.Utility;
using UnityEngine;
using UnityEngine.UIElements;

namespace Script.UI_Script.Toolkit.Views
{
    /// <summary>
    /// Implementation of the <see cref="IAboutDialogView"/>
    /// </summary>
    public class AboutDialogView : PopupView, IAboutDialogView, ILinkHandler
    {
        /// <summary>
        /// Switched on the root element from the IsEarlyAccess flag, so the stylesheet can give the
        /// dialog a different look when that flag is set.
        /// </summary>
        public const string EarlyAccessUSSClass = "about-dialog--early-access";

        private readonly IURLOpener _urlOpener;
        private readonly IExternalLinksService _externalLinksService;

        [VisualElementReference]
        public Label VersionLabel { get; private set; }
        [VisualElementReference]
        public Button LDrawButton { get; private set; }
        [VisualElementReference]
        public VisualElement Content { get; private set; }

        public const string PlaceholderLinkLDraw = "#LDraw";
        public const string PlaceholderLinkPovRay = "#POVRay";
        public const string PlaceholderLinkEyesight = "#Eyesight";
        public const string PlaceholderLinkTos = "#TOS";

        public AboutDialogView(IViewRoot viewRoot, IShadowRoot shadowRoot, IAboutDialogView.InitializationData initializationData, IURLOpener urlOpener, IExternalLinksService externalLinksService) : base(viewRoot, shadowRoot)
        {
            // Fills the [VisualElementReference] properties from the dialog's element tree before
            // any of them is used below.
            VisualElementUtility.GetVisualElementReferences(this, VisualElement);

            VersionLabel.text = "Version " + initializationData.Version;

            VisualElement.EnableInClassList(EarlyAccessUSSClass, initializationData.IsEarlyAccess);

            _urlOpener = urlOpener;
            _externalLinksService = externalLinksService;

            LDrawButton.clicked += () => OpenLink(PlaceholderLinkLDraw);

            // ToList takes a snapshot of the query. Each label gets the Link cursor only while
            // over a text link (onlyOnTextLink is true), plus a click manipulator that has this
            // view as its ILinkHandler.
            foreach (var label in Content.Query<Label>().ToList())
            {
                label.AddManipulator(new StudioCursorManipulator(MouseCursorManager.MouseState.Link, true));
                label.AddManipulator(new LinkClickManipulator(this));
            }
        }

        /// <summary>
        /// Open link
        /// </summary>
        /// <param name="link">The link to open</param>
        public void OpenLink(string link)
        {
            // Only the four exact placeholder strings map to a key. For example, "#TOS" gives
            // TermsOfService, while "#tos" or a full URL falls through to None.
            var key = link switch
            {
                PlaceholderLinkLDraw => ExternalLinkKeyEnum.LDraw,
                PlaceholderLinkPovRay => ExternalLinkKeyEnum.PovRay,
                PlaceholderLinkEyesight => ExternalLinkKeyEnum.EyesightRenderer,
                PlaceholderLinkTos => ExternalLinkKeyEnum.TermsOfService,
                _ => ExternalLinkKeyEnum.None
            };

            if (key == ExternalLinkKeyEnum.None)
            {
                Debug.LogWarning("Unrecognized link: " + link);
                return;
            }
            
            // A known key can still have no URL in the links service, and then nothing is opened.
            if (!_externalLinksService.TryGetExternalLink(key, out var url))
            {
                Debug.LogWarning($"Failed to get URL for link key: {key}");
                return;
            }
            _urlOpener.OpenURL(url);
        }
    }
}
