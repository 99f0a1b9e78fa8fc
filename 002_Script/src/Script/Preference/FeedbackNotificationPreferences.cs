/*
 * Keeps three per-notification records in the player prefs: a list of confirmed ids, and two
 * counters by id for times dismissed and feature uses. Data reads and writes all three together,
 * storing null members as empty, and DefaultData gathers the defaults. Every change copies the
 * stored list or dictionary, edits the copy and assigns it back, so the stored value is replaced
 * rather than changed in place.
 */
using System.Collections.Generic;
using Studio.PreferencesFramework;

namespace Script.Preference
{
    /// <summary>
    /// The feedback prompts confirmed, dismissed and their feature uses, kept in the player prefs by
    /// notification id.
    /// </summary>
    public class FeedbackNotificationPreferences : IFeedbackNotificationPreferences
    {
        private readonly IPreference<List<string>> _confirmed =
            new PlayerPrefsPreference<List<string>>("FeedbackNotification.Confirmed", new List<string>());
        private readonly IPreference<Dictionary<string, int>> _timesDismissed =
            new PlayerPrefsPreference<Dictionary<string, int>>("FeedbackNotification.TimesDismissed", new Dictionary<string, int>());
        private readonly IPreference<Dictionary<string, int>> _featureUses =
            new PlayerPrefsPreference<Dictionary<string, int>>("FeedbackNotification.FeatureUses", new Dictionary<string, int>());

        public FeedbackNotificationPreferencesData Data
        {
            get => new FeedbackNotificationPreferencesData
                { ConfirmedNotificationIds = _confirmed.Value, TimesDismissed = _timesDismissed.Value, FeatureUses = _featureUses.Value };
            set
            {
                _confirmed.Value = value.ConfirmedNotificationIds ?? new List<string>();
                _timesDismissed.Value = value.TimesDismissed ?? new Dictionary<string, int>();
                _featureUses.Value = value.FeatureUses ?? new Dictionary<string, int>();
            }
        }

        public FeedbackNotificationPreferencesData DefaultData => new FeedbackNotificationPreferencesData
            { ConfirmedNotificationIds = _confirmed.DefaultValue, TimesDismissed = _timesDismissed.DefaultValue, FeatureUses = _featureUses.DefaultValue };

        public string Key => typeof(FeedbackNotificationPreferences).FullName;

        public bool IsFeedbackNotificationConfirmed(string notificationId) => _confirmed.Value.Contains(notificationId);

        public void SetFeedbackNotificationConfirmed(string notificationId, bool confirmed)
        {
            var ids = new List<string>(_confirmed.Value);
            // Removing first keeps each id at most once. Confirming again moves the id to the end,
            // and false only removes it.
            ids.Remove(notificationId);
            if (confirmed)
            {
                ids.Add(notificationId);
            }

            _confirmed.Value = ids;
        }

        public int GetTimesFeedbackNotificationDismissed(string notificationId) => Get(_timesDismissed, notificationId);

        public void SetTimesFeedbackNotificationDismissed(string notificationId, int value) => Set(_timesDismissed, notificationId, value);

        public int GetFeatureUsesForFeedbackNotification(string notificationId) => Get(_featureUses, notificationId);

        public void SetFeatureUsesForFeedbackNotification(string notificationId, int value) => Set(_featureUses, notificationId, value);

        /// <summary>
        /// An id that was never set reads as 0.
        /// </summary>
        private static int Get(IPreference<Dictionary<string, int>> preference, string notificationId)
        {
            return preference.Value.TryGetValue(notificationId, out var value) ? value : 0;
        }

        private static void Set(IPreference<Dictionary<string, int>> preference, string notificationId, int value)
        {
            // Copies the dictionary and sets one key, adding or overwriting it. For example,
            // setting "a" to 3 on {a: 1, b: 2} stores {a: 3, b: 2}.
            preference.Value = new Dictionary<string, int>(preference.Value) { [notificationId] = value };
        }
    }
}
