namespace Studio.DataModel.BackendData
{
    /// <summary>
    /// An item in a colour and its count in the inventory it belongs to.
    /// </summary>
    public class InventoryEntryVariant
    {
        public InventoryItem Item { get; set; }

        public int Quantity { get; set; }

        public int ExtraQuantity { get; set; }

        public int ColorId { get; set; }
    }
}
