using Script.UI_Script.Toolkit.Views;
using Studio.UI.Services;
using UnityEngine.UIElements;

namespace Script.UI_Script.PopUpDialog
{
    /// <summary>
    /// Tells whether a pop-up's shadow backdrop is up, that is, whether a dialog is open.
    /// </summary>
    public class OverlayShadowPanelRoot
    {
        private readonly IViewRootFactory _viewRootFactory;

        public OverlayShadowPanelRoot(IViewRootFactory viewRootFactory)
        {
            _viewRootFactory = viewRootFactory;
        }

        public bool HasAtLeastOneOverlayShadowPanel => _viewRootFactory.Panel.Q(className: ShadowRoot.ShadowClass) != null;
    }
}
