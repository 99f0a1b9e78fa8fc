using System;

namespace Script.Services {
	/// <summary>
	/// The FeedbackNotificationService is in charge of making sure that the right feedback notification is shown for the current user at the right time.
	/// It applies the following logic each time <see cref="IFeatureUsageTracker"/> tells it that a feature has been touched:
	/// <list type="number">
	/// <item> If the user is not an Early Access Tester, we do nothing. </item>
	/// <item> For each <see cref="FeedbackNotification"/> in the list,
	///		<list type="number">
	///			<item> If it has already been dismissed/confirmed, we skip it. </item>
	///			<item> If it is not connected to the new feature, we skip it. </item>
	///			<item> If we have reached the maximum number of uses for reaching a notification, we skip it. </item>
	///			<item> Otherwise we have found the winner and can delivery it to readers of <see cref="NotificationReadyToShow"/>. <item_note> If we have, ourselves, already shown a notification, this will not happen. We are limited to one per navigation. </item_note></item>
	///		</list>
	/// </item>
	/// </list>
	/// </summary>
	public interface IFeedbackNotificationService {
		/// <summary>
		/// Raised when the service has found a notification that should be shown for this navigation and is ready to show. Only raised at most once per navigation.
		/// </summary>
		public event Action<FeedbackNotification> NotificationReadyToShow;

		/// <summary>
		/// The rating is passed with the confirmation so it is recorded together with the confirmed
		/// notification.
		/// </summary>
		public void HandleFeedbackNotificationConfirmed(FeedbackNotification notification, int rating);
		/// <summary>
		/// Dismissal is reported separately from confirmation; the preferences count how many times
		/// each notification is dismissed.
		/// </summary>
		public void HandleFeedbackNotificationDismissed(FeedbackNotification notification);
	}
}
