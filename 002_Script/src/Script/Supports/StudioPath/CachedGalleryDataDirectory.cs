/*
 * A path type of its own; its constructor only forwards the path.
 */
namespace Script.Supports.StudioPath
{
    public class CachedGalleryDataDirectory : StudioPathBase<CachedGalleryDataDirectory>
    {
        public CachedGalleryDataDirectory(string path) : base(path)
        {
        }
    }
}
