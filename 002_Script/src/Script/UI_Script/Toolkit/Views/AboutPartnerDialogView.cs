/*
 * About dialog view that shows the version and makes every label in its content area a clickable
 * link. Each label gets a link cursor and a LinkClickManipulator bound to this view, which is its
 * own ILinkHandler. OpenLink maps the placeholder string of a clicked link to a fixed external
 * address and passes it to the injected handler.
 */
using System;
using System.Linq;
using Cysharp.Threading.Tasks;
using Studio.UI;
using Studio.UI.Handler;
using Studio.UI.Manipulators;
using Studio.UI.Utility;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;

namespace Script.UI_Script.Toolkit.Views
{
    public class AboutPartnerDialogView : PopupView, IAboutDialogView, ILinkHandler
    {
        private readonly ILinkHandler _linkhandler;

        [VisualElementReference]
        public Label VersionLabel { get; private set; }

        [VisualElementReference]
        public VisualElement Content { get; private set; }

        private const string PlaceholderLinkPovRay = "#POVRay";
        private const string PlaceholderLinkEyesight = "#Eyesight";
        private const string PlaceholderLinkI18N = "#I18N";
        private const string PlaceholderLinkCycles = "#Cycles";
        private const string PlaceholderLinkSharpPDF = "#SharpPDF";

        public AboutPartnerDialogView(IViewRoot viewRoot, global::Studio.View.Overlay.IOverlayShadowRoot shadowRoot, IAboutDialogView.InitializationData initializationData,
            ILinkHandler linkhandler) : base(viewRoot, shadowRoot)
        {
            // Fills the properties marked VisualElementReference from the view's tree; this must
            // run before VersionLabel and Content are used below.
            VisualElementUtility.GetVisualElementReferences(this, VisualElement);

            VersionLabel.text = $"Version {initializationData.Version}";

            _linkhandler = linkhandler;

            // The query finds every label under Content, nested ones included, so each of them
            // becomes a link target whether or not it holds a placeholder.
            var labels = Content.Query<Label>().ToList();
            labels.ForEach(e =>
            {
                e.AddManipulator(new StudioCursorManipulator(MouseCursorManager.MouseState.Link));
                e.AddManipulator(new LinkClickManipulator(this));
            });
        }

        public void OpenLink(string link)
        {
            // Only the five placeholder constants are accepted. Any other string, such as a plain
            // address, throws ArgumentOutOfRangeException instead of being opened.
            var url = link switch
            {
                PlaceholderLinkI18N => "https://www.gnu.org/licenses/old-licenses/gpl-2.0.en.html",
                PlaceholderLinkCycles => "https://www.apache.org/licenses/LICENSE-2.0",
                PlaceholderLinkSharpPDF => "https://opensource.org/license/mit",
                PlaceholderLinkPovRay => "https://www.gnu.org/licenses/old-licenses/gpl-2.0.en.html",
                PlaceholderLinkEyesight => "https://help.example/help.asp?helpID=2079",
                _ => throw new ArgumentOutOfRangeException()
            };
            _linkhandler.OpenLink(url);
        }
    }
}
