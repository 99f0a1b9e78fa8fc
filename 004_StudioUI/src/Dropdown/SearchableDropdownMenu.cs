using System;
using System.Linq;
using UnityEngine.UIElements;

namespace Studio.UI.Dropdown
{
    /// <summary>
    /// Adds a search field above DropdownMenu's items and hides every item whose text does not
    /// contain the typed text, ignoring case. Each change to the field's value runs Filter over all
    /// buttons in the item container. On drop-down, the menu can also scroll its list to the first
    /// checked item.
    /// </summary>
    public class SearchableDropdownMenu : DropdownMenu, ISearchableDropdownMenu
    {
        public SearchableDropdownMenu()
        {
            // Inserting at index 0 keeps the field above the item container that the base
            // constructor added.
            RootElement.Insert(0, SearchField);
            SearchField.RegisterValueChangedCallback(evt => Filter(evt.newValue));
        }

        public TextField SearchField { get; } = new TextField { name = "DropdownSearchField" };

        public string SearchTextPlaceholder { get; set; }

        public bool ScrollToFirstCheckedItem { get; set; }

        /// <summary>
        /// Forwards to the base AddItem and discards the Button it returns.
        /// </summary>
        void ISearchableDropdownMenu.AddItem(string text, bool isChecked, Action action)
        {
            AddItem(text, isChecked, action);
        }

        public override void DropDown(VisualElement anchor)
        {
            base.DropDown(anchor);
            // The cast requires ItemContainer to still be a ScrollView; any other element type
            // would throw here.
            var scrollView = (ScrollView)ItemContainer;
            var first = scrollView.Query<Button>().ToList().FirstOrDefault(b => b.ClassListContains(CheckedItemClassName));
            // Scrolls only when the flag is set and a checked item exists, moving the offset down
            // to that item's layout top.
            if (ScrollToFirstCheckedItem && first != null)
            {
                scrollView.scrollOffset = new UnityEngine.Vector2(0, first.layout.y);
            }
        }

        private void Filter(string text)
        {
            foreach (var item in ItemContainer.Query<Button>().ToList())
            {
                // An empty or null search shows every item; otherwise it is a case-insensitive
                // substring test, so "bri" keeps "Brick".
                var shown = string.IsNullOrEmpty(text) || item.text.Contains(text, StringComparison.OrdinalIgnoreCase);
                item.style.display = shown ? DisplayStyle.Flex : DisplayStyle.None;
            }
        }
    }
}
