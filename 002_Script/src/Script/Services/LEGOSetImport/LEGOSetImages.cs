/*
 * Plain data holder pairing a set number with URLs for its main, instruction and box images.
 */
namespace Script.Services.LEGOSetImport
{
    public class LEGOSetImages
    {
        public string SetNumber { get; set; }
        public string MainImageURL { get; set; }
        public string InstructionImageURL { get; set; }
        public string BoxImageURL { get; set; }
    }
}
