/*
 * One wanted-list line: an item by type and number, plus the colour id and the quantity wanted,
 * all given to the only constructor.
 */
using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    [DataContract(Name = "WantedListItem")]
    public class WantedListItemDTO
    {
        public WantedListItemDTO(ItemTypeDTO itemType, string itemNumber, int colorId, int quantity)
        {
            ItemType = itemType;
            ItemNumber = itemNumber;
            ColorId = colorId;
            Quantity = quantity;
        }

        [DataMember(Name = "itemType", EmitDefaultValue = true)]
        public ItemTypeDTO ItemType { get; set; }

        [DataMember(Name = "itemNumber", EmitDefaultValue = true)]
        public string ItemNumber { get; set; }

        [DataMember(Name = "colorId", EmitDefaultValue = true)]
        public int ColorId { get; set; }

        /// <summary>
        /// No range is checked here, and 0 is still written because EmitDefaultValue is true.
        /// </summary>
        [DataMember(Name = "quantity", EmitDefaultValue = true)]
        public int Quantity { get; set; }
    }
}
