using System;
using UnityEngine;

namespace Studio.UI.Dropdown
{
    /// <summary>
    /// A dropdown of its own layout, shown in a container below a place on the screen.
    /// </summary>
    public interface ICustomDropdown
    {
        /// <summary>
        /// Raised when it closes; true when the focus goes back to where it was.
        /// </summary>
        event Action<bool> Closed;

        void DropDown(Rect position);

        void Hide(bool giveFocusBack);
    }
}
