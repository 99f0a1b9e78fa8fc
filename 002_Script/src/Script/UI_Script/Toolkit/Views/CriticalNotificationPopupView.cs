/*
 * Displays one notification in a popup. It shows a title, rich content rendered into
 * ContentContainer by a web content component, an optional image with a loading spinner, an
 * optional dismiss toggle, and confirm and update buttons. Assigning Data re-runs UpdateUI, which
 * pushes every field onto the elements, so the shown notification can be swapped while the popup
 * is open. Button clicks are only forwarded as events. The dismiss choice is mirrored both ways
 * between the toggle and the observable DismissValue. The image height follows its laid-out width
 * and is recomputed on each geometry change.
 */
using System;
using Studio.Common.Observables;
using Studio.UI;
using Studio.UI.Components;
using Studio.UI.Controls;
using Studio.UI.Utility;
using UnityEngine;
using UnityEngine.UIElements;

namespace Script.UI_Script.Toolkit.Views
{
    /// <summary>
    /// Implementation of the ICriticalNotificationPopupView interface.
    /// </summary>
    public class CriticalNotificationPopupView : PopupView, ICriticalNotificationPopupView
    {
        public event Action ConfirmButtonClicked;
        public event Action UpdateButtonClicked;
        public event Action LearnMoreLinkClicked;

        /// <summary>
        /// Backing field for Data; UpdateUI reads every displayed value from it.
        /// </summary>
        ICriticalNotificationPopupView.InitializationData _data;

        [VisualElementReference]
        public VisualElement MediaImage { get; private set; }
        [VisualElementReference]
        public LoadingSpinner LoadingSpinner { get; private set; }
        [VisualElementReference]
        public VisualElement ContentContainer { get; private set; }
        [VisualElementReference]
        public Button LearnMoreLink { get; private set; }
        [VisualElementReference]
        public Toggle DismissToggle { get; private set; }
        [VisualElementReference]
        public Button ConfirmButton { get; private set; }
        [VisualElementReference]
        public Button UpdateButton { get; private set; }
        
        [VisualElementReference]
        public VisualElement ShadowElement { get; private set; }
        
        [VisualElementReference]
        public ScrollView ScrollView { get; private set; }

        public IWebContentViewComponent ContentView { get; }

        /// <inheritdoc />
        public ICriticalNotificationPopupView.InitializationData Data
        {
            get => _data;
            set
            {
                _data = value;
                UpdateUI();
            }
        }

        /// <inheritdoc />
        public IObservableValue<bool> DismissValue { get; }

        /// <inheritdoc />
        public CriticalNotificationPopupView(IViewRoot viewRoot, IShadowRoot shadowRoot, IScrollSettings scrollSettings, IHTMLToVisualElementFormatter formatter) : base(viewRoot, shadowRoot)
        {
            // Must run first, because the element properties used below stay unset until this
            // binds them.
            VisualElementUtility.GetVisualElementReferences(this, VisualElement);
            ContentView = new WebContentViewComponent(ContentContainer, formatter);
            // Starts false. From here on, the toggle and this value keep each other in step
            // through the two change handlers.
            DismissValue = new ObservableValue<bool>(false);

            ConfirmButton.clicked += HandleConfirmButtonClicked;
            UpdateButton.clicked += HandleUpdateButtonClicked;
            LearnMoreLink.clicked += HandleLearnMoreLinkClicked;
            DismissToggle.RegisterValueChangedCallback(HandleDismissToggleChanged);
            DismissValue.ValueChanged += HandleDismissValueChanged;

            MediaImage.RegisterCallback<GeometryChangedEvent>(HandleMediaImageGeometryChanged);
            ScrollView.mouseWheelScrollSize = scrollSettings.ScrollSpeed;

            UpdateUI();
        }

        void UpdateUI()
        {
            TitleLabel.text = Data.Title;
            LearnMoreLink.text = Data.LearnMoreText;
            DismissToggle.style.display = Data.ShowDismissToggle ? DisplayStyle.Flex : DisplayStyle.None;
            DismissToggle.text = Data.DismissText;
            ConfirmButton.text = Data.ConfirmText;
            // While the update button is shown, confirm switches to the secondary style; otherwise
            // confirm is the primary button.
            ConfirmButton.EnableInClassList("button--primary", !Data.ShowUpdateButton);
            ConfirmButton.EnableInClassList("button--secondary", Data.ShowUpdateButton);
            UpdateButton.style.display = Data.ShowUpdateButton ? DisplayStyle.Flex : DisplayStyle.None;
            UpdateButton.text = Data.UpdateText;
            MediaImage.style.backgroundImage = Data.Image;
            // A missing image hides the element, because the implicit bool conversion of a Unity
            // object treats null as false.
            MediaImage.style.display = Data.Image ? DisplayStyle.Flex : DisplayStyle.None;
            // The spinner shows only while HasImage says an image is expected but Image is still
            // unset. For example, HasImage true and Image null gives Flex.
            LoadingSpinner.style.display = Data.HasImage && !Data.Image ? DisplayStyle.Flex : DisplayStyle.None;
            ShadowElement.style.display = Data.HasMoreNotifications ? DisplayStyle.Flex : DisplayStyle.None;

            UpdateImageSize();
        }

        void UpdateImageSize()
        {
            if (Data.Image == null)
            {
                return;
            }
            // Keeps the image's aspect ratio at the current laid-out width. A 400-wide layout and
            // an 800x600 image give 400 * 600 / 800 = 300. The math is done in float because
            // layout.width is a float.
            MediaImage.style.height = MediaImage.layout.width * Data.Image.height / Data.Image.width;
        }

        void HandleConfirmButtonClicked()
        {
            ConfirmButtonClicked?.Invoke();
        }
        
        void HandleUpdateButtonClicked()
        {
            UpdateButtonClicked?.Invoke();
        }

        void HandleLearnMoreLinkClicked()
        {
            LearnMoreLinkClicked?.Invoke();
        }

        void HandleDismissToggleChanged(ChangeEvent<bool> evt)
        {
            DismissValue.Value = evt.newValue;
        }

        void HandleDismissValueChanged(bool a, bool newValue)
        {
            // Toggle.value raises a change event only when the value actually differs, so a change
            // that came from the toggle does not bounce back again.
            DismissToggle.value = newValue;
        }

        /// <summary>
        /// The layout width is known only after layout, so the height is recomputed each time the
        /// image's geometry changes.
        /// </summary>
        void HandleMediaImageGeometryChanged(GeometryChangedEvent evt)
        {
            UpdateImageSize();
        }
    }
}
