using System;
using Script.UI_Script.Toolkit.Views;
using Studio.UI;
using UnityEngine.UIElements;

namespace Script.UI_Script.PopUpDialog
{
    /// <summary>
    /// A yes/no question with a "don't show again" check box. OnSubmit gets true for Yes and false
    /// for No or close; OnClickDontShowAgain gets the box's state each time it is clicked.
    /// </summary>
    public class YesNoDialogWithDontShowAgainCheckBox : YesNoDialogStyle2
    {
        public event Action<bool> OnClickDontShowAgain;

        public YesNoDialogWithDontShowAgainCheckBox(IViewRoot viewRoot, IShadowRoot shadowRoot, YesNoDialogInitializationData data) : base(viewRoot, shadowRoot, data)
        {
            VisualElement.Q<Toggle>("DontShowAgainToggle").RegisterValueChangedCallback(evt => OnClickDontShowAgain?.Invoke(evt.newValue));
        }
    }
}
