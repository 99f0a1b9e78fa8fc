namespace Script.Bucket
{
    /// <summary>
    /// What a new palette is: its name and file, its kind, and how it shows its parts.
    /// </summary>
    public class BrickPaletteInitializationData
    {
        public enum BrickSortingT
        {
            Default
        }

        public string PaletteName { get; set; }

        public string PaletteFilePath { get; set; }

        /// <summary>
        /// The most parts the palette keeps (the newest first); 0 for no limit.
        /// </summary>
        public int Capacity { get; set; }

        public bool IsCategory { get; set; }

        public bool IsMetaCategory { get; set; }

        public bool IsTheMainPalette { get; set; }

        public bool IsCustomPalette { get; set; }

        public bool IsAContestPalette { get; set; }

        public bool IsForCustomBricks { get; set; }

        public bool IsMyCollectionPalette { get; set; }

        public bool EnableBrickColors { get; set; }

        public bool EnableGrouping { get; set; }

        public bool EnableBrickCounting { get; set; }

        public bool ForceToSetLoaded { get; set; }

        public bool ForceToSetModified { get; set; }

        public bool ForceToIgnoreSorting { get; set; }

        public BrickSortingT BrickSortingType { get; set; }
    }
}
