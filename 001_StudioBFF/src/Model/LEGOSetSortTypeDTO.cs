using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Studio.BFF.Model
{
    /// <summary>
    /// What a set list is sorted by: set number, release year or part count.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum LEGOSetSortTypeDTO
    {
        [EnumMember(Value = "SET")]
        SET_NAME,

        [EnumMember(Value = "RELEASE")]
        RELEASE_YEAR,

        [EnumMember(Value = "PART")]
        PART_COUNT
    }
}
