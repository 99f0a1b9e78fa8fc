/*
 * Fills a small debug dialog with the version string and a bold build-info block listing the
 * branch name and commit id, each on its own line.
 */
using System.Text;
using Studio.UI;
using Studio.UI.Utility;
using UnityEngine.UIElements;

namespace Script.UI_Script.Toolkit.Views
{
    /// <summary>
    /// Implementation of the <see cref="IDebugInfoDialogView"/>
    /// </summary>
    public class DebugInfoDialogView : PopupView, IDebugInfoDialogView
    {
        [VisualElementReference]
        public Label VersionLabel { get; private set; }
        [VisualElementReference]
        public Label BuildInfo { get; private set; }
        
        public DebugInfoDialogView(IViewRoot viewRoot, IShadowRoot shadowRoot, IDebugInfoDialogView.InitializationData initializationData) : base(viewRoot, shadowRoot)
        {
            VisualElementUtility.GetVisualElementReferences(this, VisualElement);
            VersionLabel.text = "Version " + initializationData.Version;

            var sb = new StringBuilder();
            // The <B> tags depend on the label rendering rich text. AppendLine ends every entry,
            // so the text ends with a line break.
            sb.AppendLine("<B>Build info:</B>");
            sb.AppendLine("- " + initializationData.BranchName);
            sb.AppendLine("- " + initializationData.CommitId);
            BuildInfo.text = sb.ToString();
        }
    }
}
