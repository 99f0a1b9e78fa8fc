// Stands in for the user clicking (host options --click and --click-in-order): about once a second it clicks the next
// of the names given in order (each once, as soon as a button of that name can be clicked), else the first button of
// one of the names given to answer dialogs whenever they show. A user can click only what is shown (no hidden
// ancestor) and enabled: a view's element, or a widget-kit object that takes clicks (button, the preferences window's
// SBButton, tab, menu item, event listener) and that no open popup blocks.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Studio.UI.Services;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;

namespace Studio.Host
{
    public class HostUser : MonoBehaviour
    {
        public List<string> ButtonNames = new List<string>();
        public List<string> ButtonsInOrder = new List<string>();

        private int _frames;

        private void Update()
        {
            if (++_frames % 60 != 0)
            {
                return;
            }

            if (ButtonsInOrder.Count > 0 && Click(ButtonsInOrder[0]))
            {
                ButtonsInOrder.RemoveAt(0);
                return;
            }

            foreach (var name in ButtonNames)
            {
                if (Click(name))
                {
                    return;
                }
            }
        }

        private static bool Click(string name)
        {
            foreach (var widget in FindObjectsOfType<Transform>())
            {
                if (widget.name == name && TakesClick(widget.gameObject))
                {
                    Debug.Log("The user clicks " + name);
                    UICamera.Notify(widget.gameObject, "OnClick", null);
                    return true;
                }
            }

            var context = FindObjectOfType<SceneContext>();
            if (context == null || context.Container.TryResolve<IViewRootFactory>() is not ViewRootFactory factory)
            {
                return false;
            }

            var button = factory.Panel.Query<VisualElement>(name).ToList().FirstOrDefault(IsShown);
            if (button == null)
            {
                return false;
            }

            Debug.Log("The user clicks " + name);
            using (var evt = ClickEvent.GetPooled())
            {
                evt.target = button;
                button.SendEvent(evt);
            }

            return true;
        }

        private static bool IsShown(VisualElement element)
        {
            if (!element.enabledInHierarchy)
            {
                return false;
            }

            for (var e = element; e != null; e = e.parent)
            {
                if (!e.visible || e.resolvedStyle.display == DisplayStyle.None)
                {
                    return false;
                }
            }

            return true;
        }

        private static bool TakesClick(GameObject widget)
        {
            if (!widget.activeInHierarchy || UICamera.IsFilteredOut(widget))
            {
                return false;
            }

            var takes = false;
            foreach (var component in widget.GetComponents<MonoBehaviour>())
            {
                if (component is UIButtonColor { isEnabled: false } || component is SBButtonColor { CurrentState: SBButtonColor.State.Disabled })
                {
                    return false;
                }

                for (var type = component.GetType(); component.enabled && !takes && type != typeof(MonoBehaviour); type = type.BaseType)
                {
                    takes = type.GetMethod("OnClick", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, System.Type.EmptyTypes, null) != null;
                }
            }

            return takes;
        }
    }
}
