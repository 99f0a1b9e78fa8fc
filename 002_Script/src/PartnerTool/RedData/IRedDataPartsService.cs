using System.Collections.Generic;
using Cysharp.Threading.Tasks;

namespace PartnerTool.RedData
{
    /// <summary>
    /// The red-data parts kept under the LDraw folder: their folders, names, paths and headers.
    /// </summary>
    public interface IRedDataPartsService
    {
        List<string> GetRedDataFolderPathList();

        string GetRedDataRootFolder();

        List<string> GetRedDataPartsNameList();

        List<string> GetRedDataPartsPathList();

        UniTask<LDrawModel> ReadRedDataPartHeaderAsync(string filePath);
    }
}
