/*
 * Wraps the feedback prompts for one app build, OS and locale; a null list is left out when
 * serialized.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    [DataContract(Name = "FeedbackNotificationsResponse")]
    public class FeedbackNotificationsResponseDTO
    {
        [DataMember(Name = "feedbackNotifications", EmitDefaultValue = false)]
        public List<FeedbackNotificationDTO> FeedbackNotifications { get; set; }
    }
}
