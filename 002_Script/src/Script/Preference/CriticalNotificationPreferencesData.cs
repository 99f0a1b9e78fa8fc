using System.Collections.Generic;

namespace Script.Preference
{
    /// <summary>
    /// Value snapshot of the critical notification preferences: the ids the user chose not to see again.
    /// </summary>
    public struct CriticalNotificationPreferencesData
    {
        public List<string> DismissedNotificationIds { get; set; }
    }
}
