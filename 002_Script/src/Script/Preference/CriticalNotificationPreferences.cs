/*
 * Remembers dismissed critical notifications as one list of ids in a single PlayerPrefsPreference.
 * Lookups search that list, and each change writes a new list back.
 */
using System.Collections.Generic;
using Studio.PreferencesFramework;

namespace Script.Preference
{
    /// <summary>
    /// The dismissed critical notifications, kept in the player prefs as one list of ids.
    /// </summary>
    public class CriticalNotificationPreferences : ICriticalNotificationPreferences
    {
        private readonly IPreference<List<string>> _dismissed =
            new PlayerPrefsPreference<List<string>>("CriticalNotification.Dismissed", new List<string>());

        public CriticalNotificationPreferencesData Data
        {
            get => new CriticalNotificationPreferencesData { DismissedNotificationIds = _dismissed.Value };
            // A null list is stored as empty, so lookups never meet null.
            set => _dismissed.Value = value.DismissedNotificationIds ?? new List<string>();
        }

        public CriticalNotificationPreferencesData DefaultData =>
            new CriticalNotificationPreferencesData { DismissedNotificationIds = _dismissed.DefaultValue };

        public string Key => typeof(CriticalNotificationPreferences).FullName;

        public bool IsCriticalNotificationDismissed(string notificationId)
        {
            return _dismissed.Value.Contains(notificationId);
        }

        public void SetCriticalNotificationDismissed(string notificationId, bool dismissed)
        {
            // Edits a copy and assigns the whole list. Removing first keeps each id at most once;
            // dismissing again moves the id to the end, and false only removes it.
            var ids = new List<string>(_dismissed.Value);
            ids.Remove(notificationId);
            if (dismissed)
            {
                ids.Add(notificationId);
            }

            _dismissed.Value = ids;
        }
    }
}
