using Cysharp.Threading.Tasks;
using Studio.DataModel.LDraw;

namespace Studio.Application.Services
{
    /// <summary>
    /// Reads only the header of an LDraw file.
    /// </summary>
    public interface ILDrawModelHeaderService
    {
        UniTask<LDrawModelHeader> ReadModelHeaderAsync(string filePath);
    }
}
