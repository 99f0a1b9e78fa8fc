namespace PartnerTool.OfficialBricks
{
    /// <summary>
    /// Loads the official bricks' part files and maps a lower-case part name to its path.
    /// </summary>
    public interface IOfficialPartsLoader
    {
        void LoadOfficialParts();

        bool TryGetPathValue(string pName, out string path);
    }
}
