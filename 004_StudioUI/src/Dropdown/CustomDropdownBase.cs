using System;
using UnityEngine;
using UnityEngine.UIElements;

namespace Studio.UI.Dropdown
{
    /// <summary>
    /// A custom dropdown: its elements in a fresh container each time it drops down.
    /// </summary>
    public abstract class CustomDropdownBase : ICustomDropdown
    {
        private readonly CustomDropdownContainer.Factory _containerFactory;

        protected CustomDropdownBase(VisualElement rootElement, CustomDropdownContainer.Factory containerFactory)
        {
            RootElement = rootElement;
            _containerFactory = containerFactory;
        }

        public event Action<bool> Closed;

        public VisualElement RootElement { get; }

        /// <summary>
        /// The container it shows in while it is dropped down.
        /// </summary>
        public CustomDropdownContainer Container { get; private set; }

        public virtual void DropDown(Rect position)
        {
            Container?.Hide(false);
            Container = _containerFactory.Create();
            Container.Hidden += HandleContainerHide;
            Container.Show(position);
        }

        public void Hide(bool giveFocusBack)
        {
            Container?.Hide(giveFocusBack);
        }

        protected virtual void HandleContainerHide(bool giveFocusBack)
        {
            Container.Hidden -= HandleContainerHide;
            RootElement.RemoveFromHierarchy();
            Closed?.Invoke(giveFocusBack);
        }
    }
}
