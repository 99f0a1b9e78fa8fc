/*
 * Shows a generic yes/no popup configured once from InitializationData passed at construction. The
 * title, content and optional button captions come from that data. Yes raises Submitted with true,
 * while No and the close button both raise false, and every path then closes the popup.
 */
using Studio.UI;
using UnityEngine;
using UnityEngine.UIElements;

namespace Script.UI_Script.Toolkit.Views
{
    public class YesNoDialog : PopupView, IYesNoDialog
    {
        public Label ContentLabel { get; private set; }
        public Button YesButton { get; private set; }
        public Button NoButton { get; private set; }

        private IYesNoDialog.InitializationData _data;
        public event System.Action<bool> Submitted;
        
        private const string k_ContentLabelName = "ContentLabel";
        private const string k_YesButtonName = "YesButton";
        private const string k_NoButtonName = "NoButton";
        
        public YesNoDialog(IViewRoot viewRoot, IShadowRoot shadowRoot, IYesNoDialog.InitializationData data) : base(viewRoot, shadowRoot)
        {
            _data = data;
            SetupUI();
        }


        private void SetupUI()
        {
            ContentLabel = VisualElement.Q<Label>(k_ContentLabelName);
            YesButton = VisualElement.Q<Button>(k_YesButtonName);
            NoButton = VisualElement.Q<Button>(k_NoButtonName);

            TitleLabel.text = _data.Title;

            ContentLabel.text = _data.Content;
            // An empty or null caption keeps the button text defined in the layout.
            if(!string.IsNullOrEmpty(_data.YesButtonText))
                YesButton.text = _data.YesButtonText;
            
            if(!string.IsNullOrEmpty(_data.NoButtonText))
                NoButton.text = _data.NoButtonText;
            
            YesButton.clicked += OnClickYes;
            NoButton.clicked += OnClickNo;
        }

        /// <summary>
        /// Reapplies the stored data and re-subscribes the buttons after the view reloads.
        /// </summary>
        protected override void HandleViewReloaded()
        {
            base.HandleViewReloaded();
            SetupUI();
        }

        private void OnClickYes()
        {
            Submitted?.Invoke(true);
            Close();
        }

        private void OnClickNo()
        {
            Submitted?.Invoke(false);
            Close();
        }

        /// <summary>
        /// Dismissing through the close button counts as No, so listeners always receive an answer.
        /// </summary>
        protected override void OnClickClose()
        {
            Submitted?.Invoke(false);
            base.OnClickClose();
        }
    }
}
