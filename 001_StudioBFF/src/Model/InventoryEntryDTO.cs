/*
 * Pairs an item variant with its sticker variants. With InventoryItemDTO.SubItems this forms a
 * tree, since an item's sub-items are again entries.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Studio.BFF.Model
{
    /// <summary>
    /// One line of an inventory.
    /// </summary>
    [DataContract(Name = "InventoryEntry")]
    public class InventoryEntryDTO
    {
        [DataMember(Name = "item", EmitDefaultValue = true)]
        public InventoryEntryVariantDTO Item { get; set; }

        [DataMember(Name = "stickerVariants", EmitDefaultValue = true)]
        public List<InventoryEntryVariantDTO> StickerVariants { get; set; }
    }
}
