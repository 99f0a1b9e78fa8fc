// Stand-in for UnityEngine.UIElements.Focusable: an event handler that can take the focus.
namespace UnityEngine.UIElements
{
    public abstract class Focusable : CallbackEventHandler
    {
        public bool focusable { get; set; }

        public abstract FocusController focusController { get; }

        public virtual void Focus()
        {
            if (focusable)
            {
                focusController?.SetFocus(this);
            }
        }
    }
}
