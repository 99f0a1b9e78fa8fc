using System;
using Studio.Common.Observables;
using UnityEngine.UIElements;

namespace Studio.UI.Dropdown
{
    /// <summary>
    /// A plain menu below the element given, as the engine's generic dropdown menu.
    /// </summary>
    public class GenericDropdownMenuWrapper : DropdownMenu
    {
        private readonly VisualElement _target;

        public GenericDropdownMenuWrapper(VisualElement target, bool matchTargetWidth = false)
        {
            _target = target;
            if (matchTargetWidth)
            {
                RootElement.style.width = target.layout.width;
            }
        }

        /// <summary>
        /// One item for each value, checked when it is the current one; choosing it sets the value.
        /// </summary>
        public void AddMenuItems<T>(IObservableValue<T> value, T[] values, Func<T, string> displayName)
        {
            foreach (var item in values)
            {
                AddItem(displayName(item), Equals(value.Value, item), () => value.Value = item);
            }
        }

        public override void DropDown(VisualElement anchor)
        {
            base.DropDown(anchor ?? _target);
        }
    }
}
