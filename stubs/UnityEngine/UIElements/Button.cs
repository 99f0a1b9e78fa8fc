// Stand-in for UnityEngine.UIElements.Button: a click, or the submit key while focused, raises clicked if enabled.
using System;

namespace UnityEngine.UIElements
{
    public class Button : TextElement
    {
        public event Action clicked;

        public Button() : this(null)
        {
        }

        public Button(Action clickEvent)
        {
            focusable = true;
            if (clickEvent != null)
            {
                clicked += clickEvent;
            }
        }

        protected override void ExecuteDefaultActionAtTarget(EventBase evt)
        {
            base.ExecuteDefaultActionAtTarget(evt);
            if ((evt is ClickEvent || evt is NavigationSubmitEvent) && enabledInHierarchy)
            {
                clicked?.Invoke();
            }
        }
    }
}
