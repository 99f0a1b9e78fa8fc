/*
 * Wraps the list of critical notifications; a null list is left out when serialized.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    [DataContract(Name = "AppNotificationsResponse")]
    public class AppNotificationsResponseDTO
    {
        [DataMember(Name = "notifications", EmitDefaultValue = false)]
        public List<AppNotificationDTO> Notifications { get; set; }
    }
}
