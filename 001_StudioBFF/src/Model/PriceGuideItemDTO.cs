using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// The price guide of one item in one colour, in the currency of the query's VAT type.
    /// </summary>
    [DataContract(Name = "PriceGuideItem")]
    public class PriceGuideItemDTO
    {
        [DataMember(Name = "itemNumber", EmitDefaultValue = true)]
        public string ItemNumber { get; set; }

        [DataMember(Name = "colorId", EmitDefaultValue = true)]
        public int ColorId { get; set; }

        [DataMember(Name = "avgPrice", EmitDefaultValue = true)]
        public double AvgPrice { get; set; }
    }
}
