using System;
using Studio.UI.Dropdown;
using UnityEngine.UIElements;

namespace Studio.UI.Controls
{
    /// <summary>
    /// A button showing a text that opens the menu its callback makes (a layout names it as
    /// Studio.UI.Controls.DropdownMenuButton).
    /// </summary>
    public class DropdownMenuButton : Button
    {
        public DropdownMenuButton()
        {
            clicked += OpenMenu;
        }

        public string Text
        {
            get => text;
            set => text = value;
        }

        public Func<IDropdown> CreateMenuCallback { get; set; }

        /// <summary>
        /// The menu open now, if any.
        /// </summary>
        public IDropdown OpenDropdown { get; private set; }

        private void OpenMenu()
        {
            if (CreateMenuCallback == null)
            {
                return;
            }

            OpenDropdown?.Hide(false);
            var dropdown = CreateMenuCallback();
            OpenDropdown = dropdown;
            dropdown.Closed += _ =>
            {
                if (OpenDropdown == dropdown)
                {
                    OpenDropdown = null;
                }
            };
            dropdown.DropDown(this);
        }
    }
}
