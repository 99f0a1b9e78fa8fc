/*
 * Sort direction, serialised by StringEnumConverter as "ASCENDING" or "DESCENDING" rather than 0
 * or 1.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Studio.BFF.Model
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum SortOrderDTO
    {
        [EnumMember(Value = "ASCENDING")]
        ASCENDING,

        [EnumMember(Value = "DESCENDING")]
        DESCENDING
    }
}
