using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Studio.BFF.Model
{
    /// <summary>
    /// The operating system, as the backend filters notifications by it.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum OSTypeDTO
    {
        [EnumMember(Value = "Mac")]
        Mac,

        [EnumMember(Value = "Win32")]
        Win32,

        [EnumMember(Value = "Win64")]
        Win64
    }
}
