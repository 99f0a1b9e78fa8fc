/*
 * Turns each NotificationReadyToShow event into an on-screen feedback prompt. It waits the
 * prompt's show delay, builds the view from the prompt's texts and wires the view's confirm and
 * dismiss events back to the notification service. It then assigns the confirmation image once
 * downloaded. One cancellation source owned by the instance cancels pending delays on Dispose, and
 * after Dispose the view callbacks throw instead of reaching the service.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;
using Script.UI_Script.Toolkit.Views;
using Studio.UI;

namespace Script.Services
{
    public class FeedbackNotificationViewService : IDisposable
    {
        readonly IViewStack _viewStack;
        readonly IFeedbackNotificationView.Factory _feedbackNotificationViewFactory;
        readonly IWebCache<Texture2D> _imageCache;
        readonly IFeedbackNotificationService _feedbackNotificationService;
        readonly CancellationTokenSource _cancellationTokenSource;

        public FeedbackNotificationViewService(IViewStack viewStack,
            IFeedbackNotificationView.Factory feedbackNotificationViewFactory, IWebCache<Texture2D> imageCache,
            IFeedbackNotificationService feedbackNotificationService)
        {
            _viewStack = viewStack;
            _feedbackNotificationViewFactory = feedbackNotificationViewFactory;
            _imageCache = imageCache;
            _feedbackNotificationService = feedbackNotificationService;
            _cancellationTokenSource = new CancellationTokenSource();
            // Subscribed in the constructor, so events are handled as soon as the instance exists;
            // Dispose removes the handler.
            _feedbackNotificationService.NotificationReadyToShow += HandleNotificationReadyToShow;
        }

        public void Dispose()
        {
            _feedbackNotificationService.NotificationReadyToShow -= HandleNotificationReadyToShow;
            _cancellationTokenSource.Cancel();
            _cancellationTokenSource.Dispose();
        }

        void HandleNotificationReadyToShow(FeedbackNotification notification)
        {
            ShowFeedbackNotificationAsync(notification, _cancellationTokenSource.Token).Forget();
        }

        async UniTask ShowFeedbackNotificationAsync(FeedbackNotification notification,
            CancellationToken cancellationToken)
        {
            // ShowDelay is in seconds, and zero or negative shows the prompt at once. The delay
            // uses scaled time on the Update loop and ends early if Dispose cancels the token.
            if (notification.ShowDelay > 0)
            {
                await UniTask.Delay(TimeSpan.FromSeconds(notification.ShowDelay), false, PlayerLoopTiming.Update,
                    cancellationToken);
            }

            // A null or empty URL means no image. The view is told up front whether an image will
            // follow, while ConfirmationImage starts null.
            bool hasConfirmationImage = !string.IsNullOrEmpty(notification.ConfirmationImageUrl);

            var viewModel = new IFeedbackNotificationView.InitializationData
            {
                Title = notification.Title,
                Prompt = notification.Prompt,
                ConfirmText = notification.ConfirmText,
                DismissText = notification.DismissText,
                ConfirmationTitle = notification.ConfirmationTitle,
                ConfirmationText = notification.ConfirmationText,
                HasConfirmationImage = hasConfirmationImage,
                ConfirmationImage = null
            };

            var feedbackNotificationView = _feedbackNotificationViewFactory.Create(viewModel);
            // Handlers are attached right after creation, so a confirm or dismiss made before the
            // image arrives is still delivered.
            feedbackNotificationView.Confirmed
                += rating => HandleFeedbackNotificationConfirmed(notification, rating);
            feedbackNotificationView.Dismissed += () => HandleFeedbackNotificationDismissed(notification);
            if (hasConfirmationImage)
            {
                // The texture is assigned only after the download finishes, so the view first
                // appears without it.
                Texture2D imageTexture = await _imageCache.GetOrDownload(notification.ConfirmationImageUrl);
                feedbackNotificationView.ConfirmationImage = imageTexture;
            }
        }

        void HandleFeedbackNotificationConfirmed(FeedbackNotification notification, int rating)
        {
            // After Dispose this line throws, so the service is not notified.
            _cancellationTokenSource.Token.ThrowIfCancellationRequested();
            _feedbackNotificationService.HandleFeedbackNotificationConfirmed(notification, rating);
        }

        void HandleFeedbackNotificationDismissed(FeedbackNotification notification)
        {
            _cancellationTokenSource.Token.ThrowIfCancellationRequested();
            _feedbackNotificationService.HandleFeedbackNotificationDismissed(notification);
        }
    }
}
