/*
 * Runs a yes/no popup that reports its outcome through Submitted and then closes. The confirm
 * button sends true; cancel or the close control sends false. SetupUI looks up the named label and
 * buttons, fills them from the stored initialization data and subscribes the click handlers. It
 * runs at construction and again after each view reload, so freshly loaded elements get their text
 * and handlers.
 */
using System;
using Studio.UI;
using UnityEngine.UIElements;

namespace Script.UI_Script.Toolkit.Views
{
    /// <summary>
    /// Implementation of IConfirmationDialog interface
    /// </summary>
    public class ConfirmationDialog : PopupView, IConfirmationDialog
    {
        public event Action<bool> Submitted;
	    
        /// <summary>
        /// Kept so that SetupUI can refill the texts each time the view is reloaded.
        /// </summary>
        private IConfirmationDialog.InitializationData _data;
        
        private const string k_ContentLabelName = "ContentLabel";
        private const string k_ConfirmButtonName = "ConfirmButton";
        private const string k_CancelButtonName = "CancelButton";
	    
        /// <inheritdoc />
        public Label ContentLabel { get; private set; }
        /// <inheritdoc />
        public Button ConfirmButton { get; private set; }
        /// <inheritdoc />
        public Button CancelButton { get; private set; }

        /// <inheritdoc />
        public ConfirmationDialog(IViewRoot viewRoot, IShadowRoot shadowRoot, IConfirmationDialog.InitializationData data) : base(viewRoot, shadowRoot)
        {
            _data = data;
            SetupUI();
        }
        
        private void SetupUI()
        {
            ContentLabel = VisualElement.Q<Label>(k_ContentLabelName);
            ConfirmButton = VisualElement.Q<Button>(k_ConfirmButtonName);
            CancelButton = VisualElement.Q<Button>(k_CancelButtonName);

            TitleLabel.text = _data.Title;
            ContentLabel.text = _data.Content;
            ConfirmButton.text = _data.ConfirmButtonText;
            CancelButton.text = _data.CancelButtonText;
            
            ConfirmButton.clicked += OnClickConfirm;
            CancelButton.clicked += OnClickCancel;
        }
	    
        /// <inheritdoc />
        protected override void HandleViewReloaded()
        {
            base.HandleViewReloaded();
            SetupUI();
        }
	    
        private void OnClickConfirm()
        {
            // Submitted fires before Close, so listeners run while the dialog is still open.
            Submitted?.Invoke(true);
            Close();
        }
	    
        private void OnClickCancel()
        {
            Submitted?.Invoke(false);
            Close();
        }

        /// <summary>
        /// Closing through the base close control counts as a cancel, so listeners still receive
        /// false.
        /// </summary>
        protected override void OnClickClose()
        {
            Submitted?.Invoke(false);
            base.OnClickClose();
        }
    }
}
