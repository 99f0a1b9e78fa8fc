/*
 * Virtualizes a wrapping grid. From the scroll view's width, the sizing object gives the item size
 * and column count, and the container is made tall enough for every row. Only indexes in the
 * visible rows keep an item view. On each scroll, geometry change, count change or refresh, views
 * leaving the range are unbound, hidden and pushed to a free stack. Missing indexes take a free
 * view or a new one, are placed by left and top from their column and row, and are then bound.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;

namespace Studio.UI.Components
{
    /// <summary>
    /// Lays the entries out in rows as wide as the scroll view and keeps an item view only for
    /// the rows in view, placed by their left and top; a scroll view with no height shows all rows.
    /// </summary>
    public class WrappingVirtualListViewComponent<TItemAbstract, TItemConcrete> : IVirtualListViewComponent<TItemAbstract>
        where TItemConcrete : class, TItemAbstract, IToolkitViewComponent
    {
        private readonly VisualElement _container;
        private readonly IListViewItemSizing _sizing;
        private readonly Vector2 _spacing;
        private readonly Func<TItemConcrete> _createItem;
        /// <summary>
        /// Extra height added below the last row.
        /// </summary>
        private readonly float _trailingSize;
        /// <summary>
        /// Maps index to view for what is bound now. Each view sits either here or in the free
        /// stack, never both.
        /// </summary>
        private readonly Dictionary<int, TItemConcrete> _boundItems = new Dictionary<int, TItemConcrete>();
        private readonly Stack<TItemConcrete> _freeItems = new Stack<TItemConcrete>();
        private int _itemCount;

        public WrappingVirtualListViewComponent(ScrollView scrollView, VisualElement container, IListViewItemSizing sizing,
            Vector2 spacing, Func<TItemConcrete> createItem, float trailingSize = 0)
        {
            ScrollView = new VirtualListScrollView(scrollView);
            _container = container;
            _sizing = sizing;
            _spacing = spacing;
            _createItem = createItem;
            _trailingSize = trailingSize;
            // Both callbacks rerun the layout without rebinding views that stay in range.
            scrollView.verticalScroller.valueChanged += _ => UpdateItems(false);
            scrollView.RegisterCallback<GeometryChangedEvent>(_ => UpdateItems(false));
        }

        public VirtualListScrollView ScrollView { get; }

        public Action<TItemAbstract, int> BindAction { get; set; }

        public Action<TItemAbstract, int> UnbindAction { get; set; }

        public int ItemCount
        {
            get => _itemCount;
            set
            {
                _itemCount = value;
                UpdateItems(false);
            }
        }

        public void Refresh()
        {
            // Rebinds every view in range, so changed data shows even where the indexes did not
            // move.
            UpdateItems(true);
        }

        public void Clear()
        {
            // The scroll is reset before the count, so the update that ItemCount triggers starts
            // from the top.
            ScrollView.VisualElement.scrollOffset = Vector2.zero;
            ItemCount = 0;
        }

        private void UpdateItems(bool rebindAll)
        {
            var scrollView = ScrollView.VisualElement;
            // columnCount must be at least 1, since the row count and positions divide by it.
            var itemSize = _sizing.GetItemSize(scrollView.layout.width, _spacing.x, out var columnCount);
            var rowHeight = itemSize.y + _spacing.y;
            // Rounds up: 10 items in 4 columns give 3 rows.
            var rowCount = (_itemCount + columnCount - 1) / columnCount;
            // No spacing follows the last row. Three rows of 100 with spacing 10 give 3 * 110 - 10
            // = 320, plus the trailing size; with no items, only the trailing size remains.
            _container.style.height = Mathf.Max(0, rowCount * rowHeight - _spacing.y) + _trailingSize;

            // This default covers every item and is used while the view has no height yet.
            int first = 0, last = _itemCount - 1;
            var viewportHeight = scrollView.layout.height;
            if (viewportHeight > 0 && rowHeight > 0)
            {
                var firstRow = Mathf.Max(0, (int)(scrollView.scrollOffset.y / rowHeight));
                // Offset 250, rows of 110 and a view 300 high give rows 2 to 5. With 4 columns,
                // that binds indexes 8 to 23, so the row cut by the bottom edge is bound whole.
                var lastRow = (int)((scrollView.scrollOffset.y + viewportHeight) / rowHeight);
                first = firstRow * columnCount;
                last = Mathf.Min(_itemCount - 1, (lastRow + 1) * columnCount - 1);
            }

            // Keys are copied because entries are removed while walking them.
            foreach (var index in new List<int>(_boundItems.Keys))
            {
                if (index < first || index > last || rebindAll)
                {
                    var item = _boundItems[index];
                    _boundItems.Remove(index);
                    UnbindAction?.Invoke(item, index);
                    // Hidden rather than removed, so the element stays in the container for reuse.
                    item.RootElement.style.display = DisplayStyle.None;
                    _freeItems.Push(item);
                }
            }

            // With no items, last is -1 and nothing is bound.
            for (int index = first; index <= last; index++)
            {
                if (_boundItems.ContainsKey(index))
                {
                    continue;
                }

                var item = _freeItems.Count > 0 ? _freeItems.Pop() : _createItem();
                // Only a new view needs adding, or one whose element has another parent; reused
                // views are still children.
                if (item.RootElement.parent != _container)
                {
                    _container.Add(item.RootElement);
                }
                var element = item.RootElement;
                element.style.display = DisplayStyle.Flex;
                // With 4 columns, index 6 lands in column 2 of row 1: left 2 * (width +
                // spacing.x), top 1 * rowHeight.
                element.style.left = index % columnCount * (itemSize.x + _spacing.x);
                element.style.top = index / columnCount * rowHeight;
                element.style.width = itemSize.x;
                element.style.height = itemSize.y;
                _boundItems[index] = item;
                // Binding comes after placement, so the bind action sees the view shown and sized.
                BindAction?.Invoke(item, index);
            }
        }
    }
}
