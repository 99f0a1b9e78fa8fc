/*
 * A popup that asks the user for a star rating, with a prompt area and a confirmation area that
 * replaces it. The constructor binds the named elements, fills every text from the initialization
 * data and hides the confirmation parts. The confirm button raises Confirmed with the rating and
 * switches to the confirmation area. The dismiss button, and a close made before confirming, both
 * raise Dismissed. The _isConfirmed flag is the only state that decides whether a close reports a
 * dismissal.
 */
using System;
using Studio.UI;
using Studio.UI.Animation;
using Studio.UI.Utility;
using UnityEngine;
using UnityEngine.UIElements;

namespace Script.UI_Script.Toolkit.Views
{
    /// <summary>
    /// The feedback prompt's popup. Confirming needs a rating; closing before confirming counts as
    /// a dismissal.
    /// </summary>
    public class FeedbackNotificationView : PopupView, IFeedbackNotificationView
    {
        public event Action<int> Confirmed;
        public event Action Dismissed;

        /// <summary>
        /// Built over the StarRating element, so it can be created only after the element
        /// references are resolved in the constructor.
        /// </summary>
        private readonly StarRatingViewComponent _starRating;
        private readonly string _confirmationTitle;
        private Texture2D _confirmationImage;
        /// <summary>
        /// Set once a rating is confirmed, and never cleared afterwards.
        /// </summary>
        private bool _isConfirmed;

        [VisualElementReference]
        public VisualElement PromptContainer { get; private set; }
        [VisualElementReference]
        public Label PromptLabel { get; private set; }
        [VisualElementReference]
        public VisualElement StarRating { get; private set; }
        [VisualElementReference]
        public Button ConfirmButton { get; private set; }
        [VisualElementReference]
        public Button DismissButton { get; private set; }
        [VisualElementReference]
        public VisualElement ConfirmationContainer { get; private set; }
        [VisualElementReference]
        public Label ConfirmationTextLabel { get; private set; }
        [VisualElementReference]
        public VisualElement ConfirmationImageElement { get; private set; }

        public FeedbackNotificationView(IViewRoot viewRoot, IShadowRoot shadowRoot, ITweenRunner tweenRunner,
            IFeedbackNotificationView.InitializationData data) : base(viewRoot, shadowRoot)
        {
            // Must run first, because every element property used below is assigned by this
            // lookup.
            VisualElementUtility.GetVisualElementReferences(this, VisualElement);
            _starRating = new StarRatingViewComponent(StarRating, tweenRunner);
            TitleLabel.text = data.Title;
            PromptLabel.text = data.Prompt;
            ConfirmButton.text = data.ConfirmText;
            DismissButton.text = data.DismissText;
            ConfirmationTextLabel.text = data.ConfirmationText;
            _confirmationTitle = data.ConfirmationTitle;
            ConfirmationContainer.style.display = DisplayStyle.None;
            // The image element starts hidden; the ConfirmationImage setter on the next line shows
            // it again only when a texture is given.
            ConfirmationImageElement.style.display = DisplayStyle.None;
            ConfirmationImage = data.ConfirmationImage;

            ConfirmButton.clicked += HandleConfirmButtonClicked;
            DismissButton.clicked += HandleDismissButtonClicked;
        }

        public Texture2D ConfirmationImage
        {
            get => _confirmationImage;
            set
            {
                _confirmationImage = value;
                ConfirmationImageElement.style.backgroundImage = value;
                // Uses Unity's object truthiness, so both a null texture and a destroyed texture
                // hide the element.
                ConfirmationImageElement.style.display = value ? DisplayStyle.Flex : DisplayStyle.None;
            }
        }

        private void HandleConfirmButtonClicked()
        {
            int rating = _starRating.RatingValue.Value;
            // A rating below 1, such as 0, is ignored, and the popup stays on the prompt with
            // nothing raised.
            if (rating < 1)
            {
                return;
            }

            // The popup stays open after confirming, now showing the confirmation title and text
            // until the user closes it.
            _isConfirmed = true;
            Confirmed?.Invoke(rating);
            PromptContainer.style.display = DisplayStyle.None;
            ConfirmationContainer.style.display = DisplayStyle.Flex;
            TitleLabel.text = _confirmationTitle;
        }

        private void HandleDismissButtonClicked()
        {
            // Dismissing reports a dismissal and closes the popup whether or not a star was
            // chosen.
            Dismissed?.Invoke();
            Close();
        }

        protected override void OnClickClose()
        {
            // A close after a confirmed rating reports nothing more; a close before it reports a
            // dismissal. In both cases the base class then closes the popup.
            if (!_isConfirmed)
            {
                Dismissed?.Invoke();
            }

            base.OnClickClose();
        }
    }
}
