using Studio.PreferencesFramework;

namespace Script.Preference {
	/// <inheritdoc />
	/// <summary> Preferences for Feedback Notifications </summary>
	public interface IFeedbackNotificationPreferences : IPreferences<FeedbackNotificationPreferencesData> {
		/// <summary> Gets whether notification has been dismissed </summary>
		bool IsFeedbackNotificationConfirmed(string notificationId);

		/// <summary> Sets notification dismissed status </summary>
		void SetFeedbackNotificationConfirmed(string notificationId, bool confirmed);
		
		/// <summary> Gets the number of times the notification has been dismissed. </summary>
		int GetTimesFeedbackNotificationDismissed(string notificationId);
		/// <summary> Sets the number of times the notification has been dismissed. </summary>
		void SetTimesFeedbackNotificationDismissed(string notificationId, int value);
		
		/// <summary> Gets the number of times the notification's feature trigger has been used. </summary>
		int GetFeatureUsesForFeedbackNotification(string notificationId);
		/// <summary> Sets the number of times the notification's feature trigger has been used. </summary>
		void SetFeatureUsesForFeedbackNotification(string notificationId, int value);
	}
}
