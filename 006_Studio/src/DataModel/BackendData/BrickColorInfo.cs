namespace Studio.DataModel.BackendData
{
    /// <summary>
    /// One colour a part comes in, with its price once known.
    /// </summary>
    public class BrickColorInfo
    {
        public int ColorId { get; set; }

        public BrickPriceInfo PriceInfo { get; set; }
    }
}
