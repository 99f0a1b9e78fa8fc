using Studio.UI.Handler;
using UnityEngine.UIElements;

namespace Studio.UI.Manipulators
{
    /// <summary>
    /// Opens a link of the element's text through the link handler when it is clicked.
    /// </summary>
    public class LinkClickManipulator : Manipulator
    {
        private readonly ILinkHandler _linkHandler;

        public LinkClickManipulator(ILinkHandler linkHandler)
        {
            _linkHandler = linkHandler;
        }

        protected override void RegisterCallbacksOnTarget()
        {
            target.RegisterCallback<PointerUpLinkTagEvent>(HandleLinkClicked);
        }

        protected override void UnregisterCallbacksFromTarget()
        {
            target.UnregisterCallback<PointerUpLinkTagEvent>(HandleLinkClicked);
        }

        private void HandleLinkClicked(PointerUpLinkTagEvent evt)
        {
            _linkHandler.OpenLink(evt.linkID);
        }
    }
}
