namespace PartnerTool.RedData
{
    /// <summary>
    /// Loads the Red Data parts list and tells whether it changed on disk.
    /// </summary>
    public interface IRedDataPartsLoader
    {
        bool IsRedDataPartsUpdated();

        void LoadRedDataParts();
    }
}
