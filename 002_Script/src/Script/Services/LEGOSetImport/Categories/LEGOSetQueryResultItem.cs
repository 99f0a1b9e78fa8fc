namespace Script.Services.LEGOSetImport.Categories
{
    /// <summary>
    /// A set as the set lists give it.
    /// </summary>
    public struct LEGOSetQueryResultItem
    {
        public string SetNumber { get; set; }
        public string SetName { get; set; }
        /// <summary>
        /// The main category, before the first "/".
        /// </summary>
        public string CategoryName { get; set; }
        public string FullCategoryName { get; set; }
        public int ReleaseYear { get; set; }
        public int PartCount { get; set; }
        public int LotCount { get; set; }
    }
}
