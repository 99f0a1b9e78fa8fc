/*
 * Names an item by type and number, the key used inside an ItemIDsBatchQuery. Its only constructor
 * takes both, so the type has no parameterless constructor.
 */
using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    [DataContract(Name = "ItemID")]
    public class ItemIDDTO
    {
        public ItemIDDTO(ItemTypeDTO itemType, string itemNumber)
        {
            ItemType = itemType;
            ItemNumber = itemNumber;
        }

        [DataMember(Name = "itemType", EmitDefaultValue = true)]
        public ItemTypeDTO ItemType { get; set; }

        [DataMember(Name = "itemNumber", EmitDefaultValue = true)]
        public string ItemNumber { get; set; }
    }
}
