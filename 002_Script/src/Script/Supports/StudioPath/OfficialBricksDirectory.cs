/*
 * A path type of its own; its constructor only forwards the path.
 */
namespace Script.Supports.StudioPath
{
    public class OfficialBricksDirectory : StudioPathBase<OfficialBricksDirectory>
    {
        public OfficialBricksDirectory(string path) : base(path)
        {
        }
    }
}
