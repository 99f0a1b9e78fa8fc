using System;
using Zenject;

namespace Studio.UI.Dropdown
{
    /// <summary>
    /// A menu with a search field that hides the items whose text does not contain the search.
    /// </summary>
    public interface ISearchableDropdownMenu : IDropdown
    {
        string SearchTextPlaceholder { get; set; }

        /// <summary>
        /// When set, the menu opens scrolled to its first checked item.
        /// </summary>
        bool ScrollToFirstCheckedItem { get; set; }

        void AddItem(string text, bool isChecked, Action action);

        public class Factory : PlaceholderFactory<ISearchableDropdownMenu>
        {
        }
    }
}
