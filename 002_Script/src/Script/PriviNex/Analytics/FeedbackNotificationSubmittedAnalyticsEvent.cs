/*
 * Carries the notification id, feature tag and rating of a submitted feedback prompt. EventName
 * packs all three after a fixed prefix, separated by spaces. For example, "n1", "build" and 4 give
 * "FeedbackNotificationSubmitted: n1 build 4".
 */
namespace Script.PriviNex.Analytics
{
    /// <summary>
    /// A rating given in a feedback prompt for a feature.
    /// </summary>
    public class FeedbackNotificationSubmittedAnalyticsEvent : IAnalyticsEvent
    {
        private readonly string _notificationId;
        private readonly string _featureTag;
        private readonly int _rating;

        public FeedbackNotificationSubmittedAnalyticsEvent(string notificationId, string featureTag, int rating)
        {
            _notificationId = notificationId;
            _featureTag = featureTag;
            _rating = rating;
        }

        public string EventName => $"FeedbackNotificationSubmitted: {_notificationId} {_featureTag} {_rating}";
    }
}
