using System.Collections.Generic;

namespace Studio.DataModel.BackendData
{
    /// <summary>
    /// One line of an inventory: the item, and the sticker variants it may come as.
    /// </summary>
    public class InventoryEntry
    {
        public InventoryEntryVariant Item { get; set; }

        public List<InventoryEntryVariant> StickerVariants { get; set; }
    }
}
