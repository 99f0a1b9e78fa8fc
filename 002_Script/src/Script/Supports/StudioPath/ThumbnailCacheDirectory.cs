/*
 * A path type of its own; its constructor only forwards the path.
 */
namespace Script.Supports.StudioPath
{
    public class ThumbnailCacheDirectory : StudioPathBase<ThumbnailCacheDirectory>
    {
        public ThumbnailCacheDirectory(string path) : base(path)
        {
        }
    }
}
