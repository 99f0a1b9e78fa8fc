using System.Collections.Generic;

namespace PartnerTool.OfficialBricks
{
    /// <summary>
    /// Where the official bricks' part files are, and which there are.
    /// </summary>
    public interface IOfficialPartsService
    {
        List<string> GetFolderPathList();

        List<string> GetPartsNameList();

        List<string> GetPartsPathList();
    }
}
