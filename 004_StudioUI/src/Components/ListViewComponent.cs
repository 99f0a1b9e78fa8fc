/*
 * Keeps a list of item views in step with a container element. Creating an item builds it through
 * the factory, records it and appends its root element. Every removal detaches the roots from the
 * hierarchy as well as dropping them from the list. Each operation raises ListChanged exactly
 * once, and items are reached by index in creation order.
 */
using System;
using System.Collections.Generic;
using UnityEngine.UIElements;
using Zenject;

namespace Studio.UI.Components
{
    /// <summary>
    /// Makes each item view through its factory and adds its element to the container.
    /// </summary>
    public class ListViewComponent<TData, TItemAbstract, TItemConcrete> : IListViewComponent<TData, TItemAbstract>
        where TItemConcrete : class, TItemAbstract, IToolkitViewComponent, IDataViewComponent<TData>
    {
        private readonly VisualElement _container;
        private readonly IFactory<TData, TItemConcrete> _itemFactory;
        /// <summary>
        /// Holds the items in creation order, which is also the order their roots were appended.
        /// </summary>
        private readonly List<TItemConcrete> _items = new List<TItemConcrete>();

        public ListViewComponent(VisualElement container, IFactory<TData, TItemConcrete> itemFactory)
        {
            _container = container;
            _itemFactory = itemFactory;
        }

        public event Action ListChanged;

        public int Count => _items.Count;

        public IReadOnlyList<TItemConcrete> Items => _items;

        public TItemConcrete this[int index] => _items[index];

        /// <summary>
        /// The explicit implementation gives interface callers the abstract type, while direct
        /// callers get the concrete one.
        /// </summary>
        TItemAbstract IListViewComponent<TData, TItemAbstract>.CreateItem(TData data) => CreateItem(data);

        /// <summary>
        /// The data parameter is optional, so an item can be made with default data and filled
        /// later.
        /// </summary>
        public TItemConcrete CreateItem(TData data = default)
        {
            var item = _itemFactory.Create(data);
            _items.Add(item);
            _container.Add(item.RootElement);
            ListChanged?.Invoke();
            return item;
        }

        public void ClearItems()
        {
            // Roots are detached first. The list is then cleared, and one ListChanged covers the
            // whole batch.
            foreach (var item in _items)
            {
                item.RootElement.RemoveFromHierarchy();
            }
            _items.Clear();
            ListChanged?.Invoke();
        }

        public void RemoveItem(TItemAbstract item)
        {
            var concrete = item as TItemConcrete;
            // Items of another type, or items not in this list, are ignored and raise no
            // ListChanged.
            if (concrete == null || !_items.Remove(concrete))
            {
                return;
            }

            concrete.RootElement.RemoveFromHierarchy();
            ListChanged?.Invoke();
        }

        public void RemoveRange(int index, int count)
        {
            // Index and count must describe a range inside the list, since _items[i] throws
            // otherwise.
            for (int i = index; i < index + count; i++)
            {
                _items[i].RootElement.RemoveFromHierarchy();
            }
            _items.RemoveRange(index, count);
            ListChanged?.Invoke();
        }
    }
}
