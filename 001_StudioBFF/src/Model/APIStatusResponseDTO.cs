/*
 * Holds the status reply: a status that is always serialized, and an optional sunset date that is
 * left out of serialized output when null.
 */
using System;
using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    [DataContract(Name = "APIStatusResponse")]
    public class APIStatusResponseDTO
    {
        [DataMember(Name = "status", EmitDefaultValue = true)]
        public APIStatusTypeDTO Status { get; set; }

        [DataMember(Name = "sunsetDate", EmitDefaultValue = false)]
        public DateTime? SunsetDate { get; set; }
    }
}
