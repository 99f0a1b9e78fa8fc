/*
 * A separate path type whose constructor only forwards the given path.
 */
namespace Script.Supports.StudioPath
{
    public class CachedApplicationDataDirectory : StudioPathBase<CachedApplicationDataDirectory>
    {
        public CachedApplicationDataDirectory(string path) : base(path)
        {
        }
    }
}
