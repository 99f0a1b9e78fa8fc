using System;

namespace Studio.UI.Components
{
    /// <summary>
    /// A list of ItemCount entries that shows only the rows in view, binding an item view to each
    /// entry shown.
    /// </summary>
    public interface IVirtualListViewComponent<T>
    {
        int ItemCount { get; set; }

        Action<T, int> BindAction { get; set; }

        Action<T, int> UnbindAction { get; set; }

        /// <summary>
        /// Binds the shown entries again.
        /// </summary>
        void Refresh();

        /// <summary>
        /// No entries, and back to the top.
        /// </summary>
        void Clear();
    }
}
