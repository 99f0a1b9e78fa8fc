using System;
using UnityEngine.UIElements;

namespace Studio.UI
{
    /// <summary>
    /// A view root that clones a layout into a container on the screen's panel.
    /// </summary>
    public class ViewRoot : IViewRoot
    {
        private readonly VisualTreeAsset _layout;
        private readonly VisualElement _panel;
        private bool _destroyed;

        public ViewRoot(VisualTreeAsset layout, VisualElement panel)
        {
            _layout = layout;
            _panel = panel;
            RootElement = _layout.CloneTree();
            _panel.Add(RootElement);
        }

        public VisualElement RootElement { get; private set; }

        public event Action Reloaded;

        public event Action Destroyed;

        /// <summary>
        /// Replaces the elements with a new clone of the layout, as when the layout file changes.
        /// </summary>
        public void Reload()
        {
            if (_destroyed)
            {
                return;
            }

            var old = RootElement;
            RootElement = _layout.CloneTree();
            _panel.Insert(_panel.IndexOf(old), RootElement);
            old.RemoveFromHierarchy();
            Reloaded?.Invoke();
        }

        public void Destroy()
        {
            if (_destroyed)
            {
                return;
            }

            _destroyed = true;
            RootElement.RemoveFromHierarchy();
            Destroyed?.Invoke();
        }
    }
}
