using System.Collections.Generic;
using UnityEngine.UIElements;

namespace Studio.UI
{
    /// <summary>
    /// The open views, topmost first, which get the keyboard's events before the editor does.
    /// A view joins when the container makes it (ViewBase's inject method) and leaves when it closes.
    /// </summary>
    public class ViewStack : IViewStack
    {
        private readonly List<ViewBase> _views = new List<ViewBase>();

        /// <summary>
        /// Puts the view on top until it closes.
        /// </summary>
        public void Push(ViewBase view)
        {
            _views.Add(view);
            view.Closed += () => _views.Remove(view);
        }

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
