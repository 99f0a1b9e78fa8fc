/*
 * Drives one critical-notification popup from start to finish. The constructor fills the view's
 * data from the notification, using the placeholder constants wherever a text field is empty. It
 * then renders the HTML content and starts loading the image in the background. View events come
 * back here. Closing cancels the image load, confirming closes and may record a dismissal,
 * updating raises UpdateRequested and then closes, and learn-more opens the link URL. The image
 * reaches the view later, through a second write to View.Data.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using Script.Services;
using Script.UI_Script.Toolkit.Views;
using Studio.UI;
using UnityEngine;

namespace Script.UI_Script.Toolkit.Controllers
{
    public class CriticalNotificationController : ICriticalNotificationController
    {
        private readonly CriticalNotification _notification;

        private readonly IWebCache<Texture2D> _textureCache;
        private readonly ICriticalNotificationService _notificationService;
        private readonly IURLOpener _urlOpener;

        /// <summary>
        /// Cancelled when the view closes, so an image that finishes downloading afterwards is
        /// never written into a closed popup.
        /// </summary>
        private readonly CancellationTokenSource _cancellationTokenSource;

        public event Action UpdateRequested;
        
        public ICriticalNotificationPopupView View { get; }

        public const string PlaceholderContent = "<p>No content has been configured for this notification.</p>";
        public const string PlaceholderLearnMoreText = "Learn more";
        public const string PlaceholderDismissText = "Don't show again";
        public const string PlaceholderConfirmText = "Confirm";
        public const string PlaceholderUpdateText = "Update";

        public CriticalNotificationController(ICriticalNotificationController.InitializationData data,
            ICriticalNotificationPopupView view,
            IWebCache<Texture2D> textureCache,
            ICriticalNotificationService notificationService,
            IURLOpener urlOpener)
        {
            _notification = data.Notification;

            View = view;
            _textureCache = textureCache;
            _notificationService = notificationService;
            _urlOpener = urlOpener;

            _cancellationTokenSource = new CancellationTokenSource();

            View.Closed += HandleViewClosed;
            View.LearnMoreLinkClicked += HandleLearnMoreLinkClicked;
            View.ConfirmButtonClicked += HandleConfirmButtonClicked;
            View.UpdateButtonClicked += HandleUpdateButtonClicked;

            // Image starts as null while HasImage already reflects the URL, so the view knows an
            // image is coming before UpdateImage supplies it.
            View.Data = new ICriticalNotificationPopupView.InitializationData
            {
                Title = _notification.Title,
                Image = null,
                HasImage = !string.IsNullOrEmpty(_notification.ImageUrl),
                LearnMoreText = string.IsNullOrEmpty(_notification.LinkTitle) ? PlaceholderLearnMoreText : _notification.LinkTitle,
                ShowDismissToggle = _notification.EnableDismiss,
                DismissText = string.IsNullOrEmpty(_notification.DismissText) ? PlaceholderDismissText : _notification.DismissText,
                ConfirmText = string.IsNullOrEmpty(_notification.ConfirmText) ? PlaceholderConfirmText : _notification.ConfirmText,
                ShowUpdateButton = _notification.EnableUpdate,
                UpdateText = string.IsNullOrEmpty(_notification.UpdateText) ? PlaceholderUpdateText : _notification.UpdateText,
                HasMoreNotifications = data.HasMoreNotifications
            };

            // Clearing first keeps new HTML from being appended after whatever the content view
            // already held.
            View.ContentView.Clear();
            if (!string.IsNullOrEmpty(_notification.Content))
                View.ContentView.AddHTML(_notification.Content);
            else
                View.ContentView.AddHTML(PlaceholderContent);

            // Not awaited, so the constructor returns while the image is still downloading.
            UpdateImage(_cancellationTokenSource.Token).Forget();
        }

        private void HandleViewClosed()
        {
            _cancellationTokenSource.Cancel();
        }

        private void HandleLearnMoreLinkClicked()
        {
            _urlOpener.OpenURL(_notification.LinkUrl);
        }

        private void HandleConfirmButtonClicked()
        {
            // The dismissal is recorded only when the toggle is checked, and the popup closes
            // either way.
            View.Close();

            if (View.DismissValue.Value)
                _notificationService.DismissCriticalNotification(_notification);
        }
        
        private void HandleUpdateButtonClicked()
        {
            // Subscribers are notified before Close is called, so their handlers run while the
            // popup is still open.
            UpdateRequested?.Invoke();
            View.Close();
        }

        /// <summary>
        /// Returns at once when there is no image URL. The token is checked only after the await
        /// because GetOrDownload takes no token. If the view closed during the download, it throws
        /// instead of touching the view. Otherwise it reads the current data, replaces only Image
        /// and writes it back, which keeps every field set in the constructor.
        /// </summary>
        private async UniTask UpdateImage(CancellationToken token)
        {
            if (string.IsNullOrEmpty(_notification.ImageUrl))
                return;

            var texture = await _textureCache.GetOrDownload(_notification.ImageUrl);

            token.ThrowIfCancellationRequested();

            var data = View.Data;

            data.Image = texture;

            View.Data = data;
        }
    }
}
