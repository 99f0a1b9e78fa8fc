/*
 * Switches between tabs keyed by a value type. Each tab pairs an optional button with a content
 * element, and only the current tab's content is displayed. Optional classes mark active content,
 * inactive content and the active button. A change of CurrentTab first sets the visibility of the
 * old and new tabs, then deactivates the old tab's listener and activates the new one, and last
 * raises CurrentTabChanged. Dispose unhooks the button handlers and drops the listeners.
 */
using System;
using System.Collections.Generic;
using UnityEngine.UIElements;

namespace Studio.UI.Components
{
    public class TabViewComponent<T> : ITabViewComponent<T>, IDisposable where T : struct
    {
        private class Tab
        {
            public Button Button;
            public VisualElement Content;
            /// <summary>
            /// Kept so Dispose can remove the same delegate it added to the button.
            /// </summary>
            public Action Clicked;
            public ITabListener Listener;
        }

        private readonly string _activeTabClass;
        private readonly string _inactiveTabClass;
        private readonly string _activeTabButtonClass;
        private readonly Dictionary<T, Tab> _tabs = new Dictionary<T, Tab>();
        /// <summary>
        /// Null means no tab is current.
        /// </summary>
        private T? _currentTab;

        /// <param name="activeTabClass">Class of the current tab's content</param>
        /// <param name="inactiveTabClass">Class of the other tabs' content</param>
        /// <param name="activeTabButtonClass">Class of the current tab's button</param>
        public TabViewComponent(string activeTabClass = null, string inactiveTabClass = null, string activeTabButtonClass = null)
        {
            _activeTabClass = activeTabClass;
            _inactiveTabClass = inactiveTabClass;
            _activeTabButtonClass = activeTabButtonClass;
        }

        public event Action<T?> CurrentTabChanged;

        public T? CurrentTab
        {
            get => _currentTab;
            set
            {
                // Setting the same tab again does nothing, so no listener is re-activated and no
                // event fires.
                if (Nullable.Equals(_currentTab, value))
                {
                    return;
                }

                var previous = _currentTab;
                _currentTab = value;
                // Any non-null tab must already be added, since the lookups in ShowTab and below
                // throw for unknown keys.
                if (previous.HasValue)
                {
                    ShowTab(previous.Value, false);
                }
                if (value.HasValue)
                {
                    ShowTab(value.Value, true);
                }

                // Listeners are told only after both contents have switched, with the old tab
                // deactivated before the new one is activated.
                if (previous.HasValue)
                {
                    _tabs[previous.Value].Listener?.Deactivate();
                }
                if (value.HasValue)
                {
                    _tabs[value.Value].Listener?.Activate();
                }

                // Raised last, with the new value, which may be null.
                CurrentTabChanged?.Invoke(value);
            }
        }

        /// <summary>
        /// Adds a tab; its button (none for tabs reached only from code) makes it current.
        /// </summary>
        public void AddTab(T tab, Button button, VisualElement content, bool isDefault = false)
        {
            var entry = new Tab { Button = button, Content = content };
            if (button != null)
            {
                entry.Clicked = () => CurrentTab = tab;
                button.clicked += entry.Clicked;
            }

            // Each key may be added once, since Dictionary.Add throws on a duplicate.
            _tabs.Add(tab, entry);
            // A new tab starts hidden unless its key is already current.
            ShowTab(tab, Nullable.Equals(_currentTab, tab));
            if (isDefault)
            {
                // Goes through the setter, so CurrentTabChanged fires as for a click. The new tab
                // has no listener yet to activate.
                CurrentTab = tab;
            }
        }

        public void SetListenerForTab(ITabListener listener, T tab)
        {
            // The tab must already be added.
            var entry = _tabs[tab];
            bool isCurrent = Nullable.Equals(_currentTab, tab);
            // For the current tab, the old listener is deactivated and the new one activated, so
            // only one listener is active for it. Other tabs just store the listener.
            if (isCurrent)
            {
                entry.Listener?.Deactivate();
            }

            entry.Listener = listener;
            if (isCurrent)
            {
                listener?.Activate();
            }
        }

        public void Dispose()
        {
            foreach (var entry in _tabs.Values)
            {
                if (entry.Button != null)
                {
                    entry.Button.clicked -= entry.Clicked;
                }

                // Later tab changes then call no listener. Contents and the current tab are left
                // as they are.
                entry.Listener = null;
            }
        }

        private void ShowTab(T tab, bool active)
        {
            var entry = _tabs[tab];
            // Display always follows the active state; the classes only add styling.
            entry.Content.style.display = active ? DisplayStyle.Flex : DisplayStyle.None;
            Enable(entry.Content, _activeTabClass, active);
            Enable(entry.Content, _inactiveTabClass, !active);
            if (entry.Button != null)
            {
                Enable(entry.Button, _activeTabButtonClass, active);
            }
        }

        private static void Enable(VisualElement element, string className, bool enable)
        {
            // A null class name skips the change, so each of the three classes is optional.
            if (className != null)
            {
                element.EnableInClassList(className, enable);
            }
        }
    }
}
