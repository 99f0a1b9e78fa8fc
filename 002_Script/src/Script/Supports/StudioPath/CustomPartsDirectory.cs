/*
 * A path type of its own; its constructor only forwards the path.
 */
namespace Script.Supports.StudioPath
{
    public class CustomPartsDirectory : StudioPathBase<CustomPartsDirectory>
    {
        public CustomPartsDirectory(string path) : base(path)
        {
        }
    }
}
