/*
 * Choices passed with an inventory to its enumeration: a handling mode for minifigures, sets,
 * missing parts and sprue parts, plus three inclusion flags.
 */
namespace Script.Services.LEGOSetImport
{
    public struct LEGOSetPartOutOptions
    {
        public LEGOSetPartOutHandling MinifigHandling { get; set; }
        public LEGOSetPartOutHandling SetHandling { get; set; }
        public LEGOSetPartOutHandling MissingPartsHandling { get; set; }
        public LEGOSetPartOutHandling SpruePartHandling { get; set; }
        public bool IncludeStickerVariants { get; set; }
        public bool IncludeExtraParts { get; set; }
        public bool IncludeStickers { get; set; }
    }
}
