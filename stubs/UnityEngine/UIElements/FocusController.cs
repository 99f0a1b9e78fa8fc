// Stand-in for UnityEngine.UIElements.FocusController: the element of a tree that has the keyboard focus.
namespace UnityEngine.UIElements
{
    public class FocusController
    {
        public Focusable focusedElement { get; private set; }

        internal void SetFocus(Focusable element) => focusedElement = element;
    }
}
