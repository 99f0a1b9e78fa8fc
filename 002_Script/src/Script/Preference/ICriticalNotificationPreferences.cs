using Studio.PreferencesFramework;

namespace Script.Preference
{
    /// <summary> Preferences for Critical Notifications </summary>
    public interface ICriticalNotificationPreferences : IPreferences<CriticalNotificationPreferencesData>
    {
        /// <summary>Gets whether notification has been dismissed</summary>
        bool IsCriticalNotificationDismissed(string notificationId);
        
        /// <summary>Sets notification dismissed status</summary>
        void SetCriticalNotificationDismissed(string notificationId, bool dismissed);
    }
}
