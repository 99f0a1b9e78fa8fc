/*
 * Holds one catalogue item with a colour id and two counts, quantity and extraQuantity. All three
 * ints are written even when zero, because EmitDefaultValue is true.
 */
using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// An item in a colour and its count.
    /// </summary>
    [DataContract(Name = "InventoryEntryVariant")]
    public class InventoryEntryVariantDTO
    {
        [DataMember(Name = "item", EmitDefaultValue = true)]
        public InventoryItemDTO Item { get; set; }

        [DataMember(Name = "quantity", EmitDefaultValue = true)]
        public int Quantity { get; set; }

        [DataMember(Name = "extraQuantity", EmitDefaultValue = true)]
        public int ExtraQuantity { get; set; }

        [DataMember(Name = "colorId", EmitDefaultValue = true)]
        public int ColorId { get; set; }
    }
}
