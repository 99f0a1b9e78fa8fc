/*
 * Moves a horizontal scroll view by one step per button click. It shows or hides two elements that
 * mark whether more content lies on each side. The offset is always clamped between zero and the
 * content width minus the view width. The marker elements are refreshed after each click, on every
 * scroller change and whenever the content's layout changes.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace Studio.UI.Components
{
    /// <summary>
    /// Left and right buttons that scroll a horizontal scroll view, hidden at its ends.
    /// </summary>
    public class ScrollButtonsViewComponent
    {
        public enum ScrollType
        {
            /// <summary>
            /// By the share of the content width given.
            /// </summary>
            FRACTION,
            /// <summary>
            /// By the width of the view.
            /// </summary>
            PAGE
        }

        private readonly ScrollView _scrollView;
        private readonly VisualElement _content;
        private readonly VisualElement _leftHideElement;
        private readonly VisualElement _rightHideElement;
        /// <summary>
        /// For FRACTION this is the share of the content width per click; PAGE ignores it.
        /// </summary>
        private readonly float _scrollAmount;
        private readonly ScrollType _scrollType;

        public ScrollButtonsViewComponent(ScrollView scrollView, VisualElement content, Button leftButton, Button rightButton,
            VisualElement leftHideElement, VisualElement rightHideElement, float scrollAmount, ScrollType scrollType = ScrollType.FRACTION)
        {
            _scrollView = scrollView;
            _content = content;
            _leftHideElement = leftHideElement;
            _rightHideElement = rightHideElement;
            _scrollAmount = scrollAmount;
            _scrollType = scrollType;
            leftButton.clicked += () => ScrollBy(-1);
            rightButton.clicked += () => ScrollBy(1);
            scrollView.horizontalScroller.valueChanged += _ => UpdateButtons();
            content.RegisterCallback<GeometryChangedEvent>(_ => UpdateButtons());
            // Sets the markers for the current layout at once. Later layout changes reach them
            // through the callback.
            UpdateButtons();
        }

        /// <summary>
        /// Is zero when the content fits, so both markers hide. Content 800 in a 500 view gives
        /// 300.
        /// </summary>
        private float MaxOffset => Mathf.Max(0, _content.layout.width - _scrollView.layout.width);

        private void ScrollBy(int direction)
        {
            // With FRACTION 0.25 and content 800, one click moves 200. PAGE moves by the view's
            // width.
            var step = _scrollType == ScrollType.PAGE ? _scrollView.layout.width : _content.layout.width * _scrollAmount;
            var offset = _scrollView.scrollOffset;
            // From 250, a right click of 200 would reach 450 but is clamped to 300.
            offset.x = System.Math.Clamp(offset.x + direction * step, 0, MaxOffset);
            _scrollView.scrollOffset = offset;
            UpdateButtons();
        }

        private void UpdateButtons()
        {
            var offset = _scrollView.scrollOffset.x;
            // The left marker shows once scrolled at all. The right one shows while the offset is
            // short of MaxOffset.
            _leftHideElement.style.display = offset > 0 ? DisplayStyle.Flex : DisplayStyle.None;
            _rightHideElement.style.display = offset < MaxOffset ? DisplayStyle.Flex : DisplayStyle.None;
        }
    }
}
