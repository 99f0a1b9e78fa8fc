/*
 * A separate path type whose constructor only forwards the given path.
 */
namespace Script.Supports.StudioPath
{
    public class CustomConnectivityDirectory : StudioPathBase<CustomConnectivityDirectory>
    {
        public CustomConnectivityDirectory(string path) : base(path)
        {
        }
    }
}
