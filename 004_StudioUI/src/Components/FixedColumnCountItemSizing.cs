using UnityEngine;

namespace Studio.UI.Components
{
    /// <summary>
    /// A fixed number of columns sharing the width, each item of a fixed height.
    /// </summary>
    public class FixedColumnCountItemSizing : IListViewItemSizing
    {
        private readonly int _columnCount;
        private readonly float _height;

        public FixedColumnCountItemSizing(int columnCount, float height)
        {
            _columnCount = columnCount;
            _height = height;
        }

        public Vector2 GetItemSize(float availableWidth, float spacing, out int columnCount)
        {
            columnCount = _columnCount;
            var width = float.IsNaN(availableWidth) || availableWidth <= 0
                ? 0f
                : (availableWidth - spacing * (_columnCount - 1)) / _columnCount;
            return new Vector2(width, _height);
        }
    }
}
