/*
 * Names one item in one colour by type, number and colour id, the key of a PriceGuideBatchQuery.
 * All three are set by the only constructor, and the properties stay writable afterwards.
 */
using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    [DataContract(Name = "ItemIDWithColor")]
    public class ItemIDWithColorDTO
    {
        public ItemIDWithColorDTO(ItemTypeDTO itemType, string itemNumber, int colorId)
        {
            ItemType = itemType;
            ItemNumber = itemNumber;
            ColorId = colorId;
        }

        [DataMember(Name = "itemType", EmitDefaultValue = true)]
        public ItemTypeDTO ItemType { get; set; }

        [DataMember(Name = "itemNumber", EmitDefaultValue = true)]
        public string ItemNumber { get; set; }

        [DataMember(Name = "colorId", EmitDefaultValue = true)]
        public int ColorId { get; set; }
    }
}
