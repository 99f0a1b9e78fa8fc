using System.Collections.Generic;
using UnityEngine.UIElements;

namespace Studio.UI
{
    /// <summary>
    /// The open views, topmost first, which get the keyboard's events before the editor does.
    /// No file of the first commit opens a view onto the stack yet, so it starts and stays empty.
    /// </summary>
    public class ViewStack : IViewStack
    {
        private readonly List<ViewBase> _views = new List<ViewBase>();

        /// <summary>
        /// Offers the event to each open view from the top down; the first that handles it ends the walk.
        /// </summary>
        public bool HandleCustomEvent(EventBase e)
        {
            for (int i = _views.Count - 1; i >= 0; i--)
            {
                if (_views[i].HandleCustomEvent(e))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
