namespace Studio.DataModel.BackendData
{
    /// <summary>
    /// One catalogue item of a wanted list, in one colour.
    /// </summary>
    public class WantedItem
    {
        public ItemType ItemType { get; set; }

        public string ItemNumber { get; set; }

        public int ColorId { get; set; }

        public int Quantity { get; set; }
    }
}
