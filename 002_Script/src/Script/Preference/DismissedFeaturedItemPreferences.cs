/*
 * Remembers dismissed featured items by name in one stored list and announces each new dismissal
 * through ItemDismissed.
 */
using System;
using System.Collections.Generic;
using Studio.PreferencesFramework;

namespace Script.Preference
{
    /// <summary>
    /// The names of the dismissed featured items, kept in the player prefs as one list.
    /// </summary>
    public class DismissedFeaturedItemPreferences : IDismissedFeaturedItemPreferences
    {
        private readonly IPreference<List<string>> _dismissed =
            new PlayerPrefsPreference<List<string>>("HomeScreen.DismissedFeaturedItems", new List<string>());

        public event Action<string> ItemDismissed;

        public bool IsDismissed(string itemName)
        {
            return _dismissed.Value.Contains(itemName);
        }

        public void Dismiss(string itemName)
        {
            var dismissed = new List<string>(_dismissed.Value);
            // An item already dismissed changes nothing and raises no event.
            if (dismissed.Contains(itemName))
            {
                return;
            }

            dismissed.Add(itemName);
            _dismissed.Value = dismissed;
            // Raised only after the new list has been stored.
            ItemDismissed?.Invoke(itemName);
        }
    }
}
