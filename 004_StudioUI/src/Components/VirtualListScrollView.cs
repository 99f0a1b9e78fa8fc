/*
 * Wraps the ScrollView of a virtual list and exposes the scroll view and its mouse-wheel step.
 */
using UnityEngine.UIElements;

namespace Studio.UI.Components
{
    /// <summary>
    /// The scroll view of a virtual list.
    /// </summary>
    public class VirtualListScrollView
    {
        public VirtualListScrollView(ScrollView scrollView)
        {
            VisualElement = scrollView;
        }

        public ScrollView VisualElement { get; }

        /// <summary>
        /// Reads and writes go straight to the scroll view, so no value is kept here.
        /// </summary>
        public float MouseWheelScrollSize
        {
            get => VisualElement.mouseWheelScrollSize;
            set => VisualElement.mouseWheelScrollSize = value;
        }
    }
}
