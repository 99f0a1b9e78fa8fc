/*
 * A separate path type whose constructor only forwards the given path.
 */
namespace Script.Supports.StudioPath
{
    public class OfficialBrickConnectivityDirectory : StudioPathBase<OfficialBrickConnectivityDirectory>
    {
        public OfficialBrickConnectivityDirectory(string path) : base(path)
        {
        }
    }
}
