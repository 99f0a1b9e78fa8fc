/*
 * Popup overlay with one text label. The base popup constructor shows the shadow layer first, then
 * the label reference is looked up and given the starting text, and LabelText reads and writes
 * that label directly.
 */
using Studio.UI.Utility;
using UnityEngine.UIElements;

namespace Script.UI_Script.Toolkit.Views
{
    public class LoadingOverlayView : PopupView, ILoadingOverlayView
    {
        [VisualElementReference]
        public Label TaskLabel { get; private set; }
        
        public string LabelText
        {
            get => TaskLabel.text;
            set => TaskLabel.text = value;
        }
        
        public LoadingOverlayView(Studio.UI.IViewRoot viewRoot, IShadowRoot shadowRoot, string text) : base(viewRoot, shadowRoot)
        {
            VisualElementUtility.GetVisualElementReferences(this, VisualElement);

            LabelText = text;
        }
    }
}
