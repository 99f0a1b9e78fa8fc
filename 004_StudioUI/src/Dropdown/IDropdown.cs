using System;
using UnityEngine.UIElements;

namespace Studio.UI.Dropdown
{
    /// <summary>
    /// A menu that drops down below an element and closes once an item is chosen.
    /// </summary>
    public interface IDropdown
    {
        /// <summary>
        /// Raised when the menu closes; true when an item was chosen.
        /// </summary>
        event Action<bool> Closed;

        void DropDown(VisualElement anchor);

        void Hide(bool itemChosen);
    }
}
