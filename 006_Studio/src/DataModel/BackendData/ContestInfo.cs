namespace Studio.DataModel.BackendData
{
    /// <summary>
    /// A contest of the server's contest list and its palette.
    /// </summary>
    public class ContestInfo
    {
        public bool IsActive { get; set; }

        public string PaletteName { get; set; }

        public string PaletteURL { get; set; }

        public string PalettePartsDataZipURL { get; set; }

        /// <summary>
        /// The same contest when the palette and its parts data come from the same addresses.
        /// </summary>
        public bool IsTheSameContest(ContestInfo other)
        {
            return other != null && PaletteURL == other.PaletteURL &&
                   PalettePartsDataZipURL == other.PalettePartsDataZipURL;
        }
    }
}
