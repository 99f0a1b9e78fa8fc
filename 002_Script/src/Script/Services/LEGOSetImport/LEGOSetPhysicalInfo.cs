/*
 * Plain data holder for a set's number along with its box weight, width, height and length.
 */
namespace Script.Services.LEGOSetImport
{
    public class LEGOSetPhysicalInfo
    {
        public string SetNumber { get; set; }
        public double BoxWeight { get; set; }
        public double BoxWidth { get; set; }
        public double BoxHeight { get; set; }
        public double BoxLength { get; set; }
    }
}
