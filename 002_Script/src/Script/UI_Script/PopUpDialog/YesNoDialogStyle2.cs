/*
 * Shows a titled question with Yes and No buttons whose captions can be replaced, and reports the
 * answer through OnSubmit. Pressing a button submits and then closes the dialog. Closing through
 * the popup's close action reports false before the base close runs.
 */
using System;
using Script.UI_Script.Toolkit.Views;
using Studio.UI;
using UnityEngine.UIElements;

namespace Script.UI_Script.PopUpDialog
{
    /// <summary>
    /// A yes/no question; OnSubmit gets true for Yes and false for No or close.
    /// </summary>
    public class YesNoDialogStyle2 : PopupView
    {
        public event Action<bool> OnSubmit;

        public YesNoDialogStyle2(IViewRoot viewRoot, IShadowRoot shadowRoot, YesNoDialogInitializationData data) : base(viewRoot, shadowRoot)
        {
            TitleLabel.text = data.Title;
            VisualElement.Q<Label>("ContentLabel").text = data.Text;
            var yesButton = VisualElement.Q<Button>("YesButton");
            var noButton = VisualElement.Q<Button>("NoButton");
            // A null or empty caption keeps the button text from the layout.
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
        }

        protected override void OnClickClose()
        {
            OnSubmit?.Invoke(false);
            base.OnClickClose();
        }

        private void Submit(bool isYes)
        {
            // The event is raised before Close, so handlers run while the dialog is still open.
            OnSubmit?.Invoke(isYes);
            Close();
        }
    }
}
