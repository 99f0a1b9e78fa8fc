using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Studio.BFF.Model
{
    /// <summary>
    /// Whether this program version is still served: active, deprecated until a sunset date, or
    /// past it.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum APIStatusTypeDTO
    {
        [EnumMember(Value = "Active")]
        Active,

        [EnumMember(Value = "Deprecated")]
        Deprecated,

        [EnumMember(Value = "Sunset")]
        Sunset
    }
}
