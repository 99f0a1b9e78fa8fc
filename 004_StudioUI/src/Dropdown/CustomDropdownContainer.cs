/*
 * Holds a scrolling box that is placed under a given screen rectangle on the panel supplied by the
 * view root factory. The box is built once in the constructor and is added to or taken off that
 * panel as it opens and closes. IsShown is true while the root has a parent, and Hide raises
 * Hidden only when the box was actually shown.
 */
using System;
using Studio.UI.Services;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;

namespace Studio.UI.Dropdown
{
    /// <summary>
    /// The scrolling box a custom dropdown shows in, laid over the screen's panel at a place.
    /// </summary>
    public class CustomDropdownContainer
    {
        private readonly VisualElement _panel;

        public CustomDropdownContainer(IViewRootFactory viewRootFactory)
        {
            // The panel is read once here, so every later Show adds the root to this same panel.
            _panel = viewRootFactory.Panel;
            RootElement.Add(ScrollView);
        }

        public event Action<bool> Hidden;

        public VisualElement RootElement { get; } = new VisualElement { name = "CustomDropdownContainer" };

        public ScrollView ScrollView { get; } = new ScrollView { name = "CustomDropdownScrollView" };

        public bool IsShown => RootElement.parent != null;

        /// <summary>
        /// The rect's bottom edge becomes the box's top, so the box hangs just below it at the same
        /// width; x=10, y=50, height=20, width=120 gives left 10, top 70, width 120.
        /// </summary>
        public void Show(Rect position)
        {
            RootElement.style.left = position.x;
            RootElement.style.top = position.yMax;
            RootElement.style.width = position.width;
            _panel.Add(RootElement);
        }

        public void Hide(bool giveFocusBack)
        {
            // An early return when the box is off the panel means Hidden fires at most once per
            // showing.
            if (!IsShown)
            {
                return;
            }

            RootElement.RemoveFromHierarchy();
            Hidden?.Invoke(giveFocusBack);
        }

        /// <summary>
        /// Zenject factory: each Create builds a new container, with the view root factory
        /// injected.
        /// </summary>
        public class Factory : PlaceholderFactory<CustomDropdownContainer>
        {
        }
    }
}
