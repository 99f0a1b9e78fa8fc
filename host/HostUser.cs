// Stands in for the user answering the program's dialogs (host option --click): about once a second it clicks
// the first button of an open view, or of an open window on the older widget kit, whose name is one of the given
// names, in the order given.
using System.Collections.Generic;
using Studio.UI.Services;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;

namespace Studio.Host
{
    public class HostUser : MonoBehaviour
    {
        public List<string> ButtonNames = new List<string>();

        private int _frames;

        private void Update()
        {
            if (++_frames % 60 != 0)
            {
                return;
            }

            foreach (var name in ButtonNames)
            {
                foreach (var widgetButton in FindObjectsOfType<UIButton>())
                {
                    if (widgetButton.name == name && widgetButton.gameObject.activeInHierarchy)
                    {
                        Debug.Log("The user clicks " + name);
                        UICamera.Notify(widgetButton.gameObject, "OnClick", null);
                        return;
                    }
                }
            }

            var context = FindObjectOfType<SceneContext>();
            if (context == null || context.Container.TryResolve<IViewRootFactory>() is not ViewRootFactory factory)
            {
                return;
            }

            foreach (var name in ButtonNames)
            {
                if (factory.Panel.Q<VisualElement>(name) is { } button)
                {
                    Debug.Log("The user clicks " + name);
                    using (var evt = ClickEvent.GetPooled())
                    {
                        evt.target = button;
                        button.SendEvent(evt);
                    }

                    return;
                }
            }
        }
    }
}
