/*
 * A separate path type whose constructor only forwards the given path.
 */
namespace Script.Supports.StudioPath
{
    public class OfficialBrickPartsDirectory : StudioPathBase<OfficialBrickPartsDirectory>
    {
        public OfficialBrickPartsDirectory(string path) : base(path)
        {
        }
    }
}
