using Studio.UI.Services;
using UnityEngine.UIElements;

namespace Script.UI_Script.Toolkit.Views
{
    /// <summary>
    /// A backdrop element on the views' panel, added by Show and removed by Hide.
    /// </summary>
    public class ShadowRoot : IShadowRoot, Studio.View.Overlay.IOverlayShadowRoot
    {
        public const string ShadowClass = "shadow-root";

        private readonly IViewRootFactory _viewRootFactory;

        public ShadowRoot(IViewRootFactory viewRootFactory)
        {
            _viewRootFactory = viewRootFactory;
        }

        public VisualElement Element { get; private set; }

        public void Show(int order, string tag, bool closeOnClick)
        {
            Hide();
            Element = new VisualElement { name = tag, userData = order };
            Element.AddToClassList(ShadowClass);
            _viewRootFactory.Panel.Add(Element);
        }

        public void Hide()
        {
            Element?.RemoveFromHierarchy();
            Element = null;
        }

        /// <summary>
        /// Shows the backdrop without closing on click; disposing the result hides it.
        /// </summary>
        public Studio.View.Overlay.IOverlayShadow Create(int order, string tag)
        {
            Show(order, tag, false);
            return new OverlayShadow(this);
        }
    }
}
