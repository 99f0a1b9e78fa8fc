/*
 * Describes a catalogue item by number, name and type, and lists its contents as inventory
 * entries. An item can therefore nest entries whose variants hold further items.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// A catalogue item and what it holds.
    /// </summary>
    [DataContract(Name = "InventoryItem")]
    public class InventoryItemDTO
    {
        [DataMember(Name = "itemNumber", EmitDefaultValue = true)]
        public string ItemNumber { get; set; }

        [DataMember(Name = "itemName", EmitDefaultValue = true)]
        public string ItemName { get; set; }

        [DataMember(Name = "itemType", EmitDefaultValue = true)]
        public ItemTypeDTO ItemType { get; set; }

        [DataMember(Name = "subItems", EmitDefaultValue = true)]
        public List<InventoryEntryDTO> SubItems { get; set; }
    }
}
