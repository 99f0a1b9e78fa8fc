using System;

namespace Studio.UI.Components
{
    /// <summary>
    /// Tabs of which one (or none) is current; only the current tab's content is shown.
    /// </summary>
    public interface ITabViewComponent<T> where T : struct
    {
        T? CurrentTab { get; set; }

        event Action<T?> CurrentTabChanged;

        /// <summary>
        /// Sets the listener of a tab; it is activated at once if its tab is the current one.
        /// </summary>
        void SetListenerForTab(ITabListener listener, T tab);
    }
}
