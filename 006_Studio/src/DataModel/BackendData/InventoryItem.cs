using System.Collections.Generic;

namespace Studio.DataModel.BackendData
{
    /// <summary>
    /// A catalogue item and, for a set or minifigure, what it holds.
    /// </summary>
    public class InventoryItem
    {
        public string ItemNumber { get; set; }

        public string ItemName { get; set; }

        public ItemType ItemType { get; set; }

        public List<InventoryEntry> SubItems { get; set; }
    }
}
