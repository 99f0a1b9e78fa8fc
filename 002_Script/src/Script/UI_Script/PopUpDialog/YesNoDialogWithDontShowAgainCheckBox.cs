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
    public class YesNoDialogWithDontShowAgainCheckBox : PopupView
    {
        public event Action<bool> OnSubmit;

        public event Action<bool> OnClickDontShowAgain;

        public YesNoDialogWithDontShowAgainCheckBox(IViewRoot viewRoot, IShadowRoot shadowRoot, YesNoDialogInitializationData data) : base(viewRoot, shadowRoot)
        {
            TitleLabel.text = data.Title;
            VisualElement.Q<Label>("ContentLabel").text = data.Text;
            var yesButton = VisualElement.Q<Button>("YesButton");
            var noButton = VisualElement.Q<Button>("NoButton");
            if (!string.IsNullOrEmpty(data.YesText))
            {
                yesButton.text = data.YesText;
            }

            if (!string.IsNullOrEmpty(data.NoText))
            {
                noButton.text = data.NoText;
            }

            yesButton.clicked += () => Submit(true);
            noButton.clicked += () => Submit(false);
            VisualElement.Q<Toggle>("DontShowAgainToggle").RegisterValueChangedCallback(evt => OnClickDontShowAgain?.Invoke(evt.newValue));
        }

        protected override void OnClickClose()
        {
            OnSubmit?.Invoke(false);
            base.OnClickClose();
        }

        private void Submit(bool isYes)
        {
            OnSubmit?.Invoke(isYes);
            Close();
        }
    }
}
