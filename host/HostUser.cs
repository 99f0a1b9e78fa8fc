// Stands in for the user clicking and typing (host options --click, --click-in-order and --type): about once a second it
// types the next of the texts given into its field (NAME=TEXT, as soon as that field can be clicked), else clicks the
// next of the names given in order (each once, as soon as a button of that name can be clicked), else the first button
// of one of the names given to answer dialogs whenever they show. A user can click only what is shown (no hidden
// ancestor) and enabled: a view's element (by its name or the text it shows), or a widget-kit object that takes clicks
// (button, the preferences window's SBButton, tab, menu item, event listener, input) and that no open popup blocks.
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
        public List<string> Typing = new List<string>();

        private int _frames;

        private void Update()
        {
            if (++_frames % 60 != 0)
            {
                return;
            }

            if (Typing.Count > 0 && Type(Typing[0]))
            {
                Typing.RemoveAt(0);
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

            // Of several, the user clicks the one placed first, top to bottom, left to right.
            var elements = Panel()?.Query<VisualElement>().ToList() ?? new List<VisualElement>();
            var button = FirstPlaced(elements.Where(e => e.name == name)) ?? FirstPlaced(elements.Where(e => ShownText(e) == name));
            if (button == null)
            {
                return false;
            }

            Debug.Log("The user clicks " + name);
            // The click lands on the element's centre.
            var bound = button.worldBound;
            using (var evt = ClickEvent.GetPooled(new Vector2(bound.x + bound.width / 2, bound.y + bound.height / 2)))
            {
                evt.target = button;
                button.SendEvent(evt);
            }

            return true;
        }

        /// <summary>
        /// Types the text into the field of the name (NAME=TEXT) once it can be clicked: the field takes the focus, its
        /// value becomes the text (its change event) and Enter submits it.
        /// </summary>
        private static bool Type(string entry)
        {
            var name = entry[..entry.IndexOf('=')];
            var text = entry[(name.Length + 1)..];
            foreach (var input in FindObjectsOfType<UIInput>())
            {
                if (input.name == name && TakesClick(input.gameObject))
                {
                    Debug.Log("The user types " + text + " into " + name);
                    input.isSelected = true;
                    input.value = text;
                    input.Submit();
                    return true;
                }
            }

            var field = Panel()?.Query<TextField>(name).ToList().FirstOrDefault(IsShown);
            if (field == null)
            {
                return false;
            }

            Debug.Log("The user types " + text + " into " + name);
            field.Focus();
            field.value = text;
            using (var enter = KeyDownEvent.GetPooled('\n', KeyCode.Return, EventModifiers.None))
            {
                enter.target = field;
                field.SendEvent(enter);
            }

            using (var submit = NavigationSubmitEvent.GetPooled())
            {
                submit.target = field;
                field.SendEvent(submit);
            }

            return true;
        }

        private static VisualElement Panel()
        {
            var context = FindObjectOfType<SceneContext>();
            return context != null && context.Container.TryResolve<IViewRootFactory>() is ViewRootFactory factory ? factory.Panel : null;
        }

        private static VisualElement FirstPlaced(IEnumerable<VisualElement> elements) =>
            elements.Where(IsShown).OrderBy(e => e.worldBound.y).ThenBy(e => e.worldBound.x).FirstOrDefault();

        private static string ShownText(VisualElement element) => element switch
        {
            TextElement textElement => textElement.text,
            RadioButton radioButton => radioButton.text,
            _ => null
        };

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

            if (widget.GetComponent<UIInput>() is { enabled: true })
            {
                return true;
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
