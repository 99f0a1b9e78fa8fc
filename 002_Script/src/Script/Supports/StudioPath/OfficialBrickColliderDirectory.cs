/*
 * A separate path type whose constructor only forwards the given path.
 */
namespace Script.Supports.StudioPath
{
    public class OfficialBrickColliderDirectory : StudioPathBase<OfficialBrickColliderDirectory>
    {
        public OfficialBrickColliderDirectory(string path) : base(path)
        {
        }
    }
}
