namespace Studio.LEGOAPI.Models
{
    /// <summary>
    /// A building instruction booklet of a set: its cover image and its file.
    /// </summary>
    public class BuildingInstructionFile
    {
        public string CoverUrl { get; set; }

        public string FileUrl { get; set; }
    }
}
