using System;
using UnityEngine;

namespace Studio.UI.Components
{
    /// <summary>
    /// As many columns as fit at the minimum width; the items grow to fill the row and keep their
    /// aspect ratio.
    /// </summary>
    public class ResponsiveItemSizing : IListViewItemSizing
    {
        private readonly Vector2 _baseSize;
        private readonly float _minWidth;

        public ResponsiveItemSizing(Vector2 baseSize, float minWidth)
        {
            _baseSize = baseSize;
            _minWidth = minWidth;
        }

        public Vector2 GetItemSize(float availableWidth, float spacing, out int columnCount)
        {
            if (float.IsNaN(availableWidth) || availableWidth <= 0)
            {
                columnCount = 1;
                return _baseSize;
            }

            columnCount = Math.Max(1, (int)((availableWidth + spacing) / (_minWidth + spacing)));
            var width = (availableWidth - spacing * (columnCount - 1)) / columnCount;
            return new Vector2(width, width * _baseSize.y / _baseSize.x);
        }
    }
}
