/*
 * Lists item kinds. StringEnumConverter writes them in JSON as the EnumMember strings PART, SET
 * and MINIFIG instead of numbers.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Studio.BFF.Model
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ItemTypeDTO
    {
        [EnumMember(Value = "PART")]
        Part,
        [EnumMember(Value = "SET")]
        Set,
        [EnumMember(Value = "MINIFIG")]
        Minifig
    }
}
