/*
 * Builds a button menu and lays it over the root of an anchor's element tree, placed just below
 * the anchor. AddItem, AddDisabledItem and AddSeparator fill ItemContainer in call order. DropDown
 * then attaches RootElement to the tree's root, and Hide detaches it and raises Closed. Clicking
 * an item first hides the menu with Closed(true) and only then runs the item's action. Items lists
 * the enabled buttons in the order they were added. IsShown is true whenever RootElement has a
 * parent.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UIElements;

namespace Studio.UI.Dropdown
{
    /// <summary>
    /// A menu of buttons laid over the top of the anchor's tree, just below the anchor; choosing an
    /// item runs its action and closes the menu.
    /// </summary>
    public class DropdownMenu : IDropdown
    {
        public const string MenuClassName = "dropdown-menu";
        public const string ItemClassName = "dropdown-menu__item";
        public const string CheckedItemClassName = "dropdown-menu__item--checked";
        public const string SeparatorClassName = "dropdown-menu__separator";

        public DropdownMenu()
        {
            RootElement.AddToClassList(MenuClassName);
            RootElement.Add(ItemContainer);
        }

        public event Action<bool> Closed;

        public VisualElement RootElement { get; } = new VisualElement { name = "DropdownMenu" };

        public VisualElement ItemContainer { get; protected set; } = new ScrollView { name = "DropdownItems" };

        public bool IsShown => RootElement.parent != null;

        public Button AddItem(string text, bool isChecked, Action action)
        {
            var item = new Button { text = text };
            item.AddToClassList(ItemClassName);
            item.EnableInClassList(CheckedItemClassName, isChecked);
            // The menu is hidden, and Closed(true) raised, before the action runs, so the action
            // sees a closed menu.
            item.clicked += () =>
            {
                Hide(true);
                action?.Invoke();
            };
            ItemContainer.Add(item);
            return item;
        }

        public void AddDisabledItem(string text)
        {
            // A disabled item gets no action, and Items leaves it out because its enabledSelf is
            // false.
            AddItem(text, false, null).SetEnabled(false);
        }

        public void AddSeparator(string path = null)
        {
            var separator = new VisualElement();
            separator.AddToClassList(SeparatorClassName);
            ItemContainer.Add(separator);
        }

        public virtual void DropDown(VisualElement anchor)
        {
            // Climbs parent links until it reaches the root, so the menu is added at the top of
            // the anchor's tree and is not clipped by the anchor's containers.
            var top = anchor;
            while (top.parent != null)
            {
                top = top.parent;
            }

            // The anchor's world bound gives the menu's left and top; an anchor at x=40, y=100
            // with height 20 puts the menu at left 40, top 120.
            var bound = anchor.worldBound;
            RootElement.style.left = bound.x;
            RootElement.style.top = bound.yMax;
            top.Add(RootElement);
        }

        public void Hide(bool itemChosen)
        {
            // Closing an unshown menu does nothing, so Closed is raised only once per drop-down.
            if (!IsShown)
            {
                return;
            }

            RootElement.RemoveFromHierarchy();
            Closed?.Invoke(itemChosen);
        }

        /// <summary>
        /// The menu's enabled items, in order.
        /// </summary>
        public Button[] Items => ItemContainer.Query<Button>().ToList().Where(b => b.enabledSelf).ToArray();
    }
}
