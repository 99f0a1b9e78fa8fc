using System;
using Script.UI_Script.Toolkit.Views;
using Studio.UI;
using UnityEngine.UIElements;

namespace Script.UI_Script.PopUpDialog
{
    /// <summary>
    /// A yes/no question with a Learn More link. OnSubmit gets true for Yes and false for No or
    /// close; OnLearnMore is raised for the link, which leaves the dialog open.
    /// </summary>
    public class YesNoLearnMoreDialog : YesNoDialogStyle2
    {
        public event Action OnLearnMore;

        public YesNoLearnMoreDialog(IViewRoot viewRoot, IShadowRoot shadowRoot, YesNoDialogInitializationData data) : base(viewRoot, shadowRoot, data)
        {
            VisualElement.Q<Button>("LearnMoreButton").clicked += () => OnLearnMore?.Invoke();
        }
    }
}
