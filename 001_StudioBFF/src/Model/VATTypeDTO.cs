using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Studio.BFF.Model
{
    /// <summary>
    /// The VAT rule prices are given with, one per currency.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum VATTypeDTO
    {
        [EnumMember(Value = "VATInc_USD")]
        VATInc_USD,

        [EnumMember(Value = "VATInc_EUR")]
        VATInc_EUR,

        [EnumMember(Value = "VATInc_NOK")]
        VATInc_NOK,

        [EnumMember(Value = "VATInc_GBP")]
        VATInc_GBP
    }
}
