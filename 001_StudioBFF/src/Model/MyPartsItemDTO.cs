using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// One part the user owns: its item number, colour (BL colour id) and how many.
    /// </summary>
    [DataContract(Name = "MyPartsItem")]
    public class MyPartsItemDTO
    {
        [DataMember(Name = "itemNumber", EmitDefaultValue = true)]
        public string ItemNumber { get; set; }

        [DataMember(Name = "color", EmitDefaultValue = true)]
        public int Color { get; set; }

        [DataMember(Name = "quantity", EmitDefaultValue = true)]
        public int Quantity { get; set; }
    }
}
