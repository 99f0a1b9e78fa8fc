using Cysharp.Threading.Tasks;

namespace Script.UI_Script.Exporter
{
    /// <summary>
    /// One export of a model to a Collada file.
    /// </summary>
    public interface IColladaExportJob
    {
        UniTask RunAsync();
    }
}
