using System.Collections.Generic;
using Cysharp.Threading.Tasks;

namespace Studio.Application.Services
{
    /// <summary>
    /// The user's own part files and their headers.
    /// </summary>
    public interface ICustomPartService
    {
        List<string> GetCustomPartsPathList();

        UniTask<LDrawModel> ReadCustomPartHeaderAsync(string path);
    }
}
