using System;
using UnityEngine.UIElements;

namespace Studio.UI
{
    /// <summary>
    /// The element tree a view is built on, cloned from its UXML layout.
    /// </summary>
    public interface IViewRoot
    {
        VisualElement RootElement { get; }

        /// <summary>
        /// Raised after the tree was rebuilt from the layout; the old elements are gone.
        /// </summary>
        event Action Reloaded;

        /// <summary>
        /// Raised when the tree was taken off the screen for good.
        /// </summary>
        event Action Destroyed;

        void Destroy();
    }
}
