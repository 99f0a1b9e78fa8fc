/*
 * Base for popups. The constructor shows the shadow layer before finding the title and close
 * button, and Close hides the layer again after the base close. Close clicks go through the
 * virtual OnClickClose, so derived dialogs can add checks or events before closing.
 */
using UnityEngine.UIElements;

namespace Script.UI_Script.Toolkit.Views
{
    /// <summary>
    /// Base class for a popup dialog. It uses a <see cref="IShadowRoot"/> object to show the view below the current page.
    /// </summary>
    public class PopupView : StudioViewBase
    {
        public const string CloseButtonName = "CloseButton";
        public const string TitleLabelName = "TitleLabel";

        private const string k_PopupDialogTag = "PopUpDialog";

        private readonly IShadowRoot _shadowRoot;
        

        public Button CloseButton { get; private set; }
        
        public Label TitleLabel { get; private set; }

        protected override bool BlockKeyEvents => true;

        public PopupView(Studio.UI.IViewRoot viewRoot, IShadowRoot shadowRoot) : base(viewRoot)
        {           
            _shadowRoot = shadowRoot;
            _shadowRoot.Show(10000, k_PopupDialogTag, false);

            SetupUI();
        }

        protected override void HandleViewReloaded()
        {
            base.HandleViewReloaded();
            
            SetupUI();
        }

        /// <summary>
        /// Private, so the SetupUI methods that derived classes declare do not replace it; it runs
        /// from this constructor before any derived constructor body.
        /// </summary>
        private void SetupUI()
        {
            TitleLabel = VisualElement.Q<Label>(TitleLabelName);
            CloseButton = VisualElement.Q<Button>(CloseButtonName);
            
            // A popup without an element named CloseButton still works; it just has no close
            // handler.
            if (CloseButton != null)
            {
                CloseButton.clicked += OnClickClose;
            }
        }

        public override void Close()
        {
            base.Close();
            _shadowRoot.Hide();
        }
        
        protected virtual void OnClickClose()
        {
            Close();
        }
    }
}
