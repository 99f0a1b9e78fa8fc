using UnityEngine.UIElements;

namespace Studio.UI
{
    /// <summary>
    /// The open views, topmost first, which get the keyboard's events before the editor does.
    /// </summary>
    public interface IViewStack
    {
        /// <summary>
        /// True when an open view used the event.
        /// </summary>
        bool HandleCustomEvent(EventBase e);
    }
}
