using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Studio.BFF.Model
{
    /// <summary>
    /// The program's release channel, as the backend filters notifications by it.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum AppTypeDTO
    {
        [EnumMember(Value = "Release")]
        Release,

        [EnumMember(Value = "EarlyAccess")]
        EarlyAccess
    }
}
