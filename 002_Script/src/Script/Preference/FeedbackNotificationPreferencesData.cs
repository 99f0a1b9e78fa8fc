using System.Collections.Generic;

namespace Script.Preference
{
    /// <summary>
    /// Value snapshot of the feedback notification preferences, each by notification id: confirmed,
    /// times dismissed and feature uses counted.
    /// </summary>
    public struct FeedbackNotificationPreferencesData
    {
        public List<string> ConfirmedNotificationIds { get; set; }
        public Dictionary<string, int> TimesDismissed { get; set; }
        public Dictionary<string, int> FeatureUses { get; set; }
    }
}
