/*
 * A path type of its own; its constructor only forwards the path.
 */
namespace Script.Supports.StudioPath
{
    public class NewPartsDirectory : StudioPathBase<NewPartsDirectory>
    {
        public NewPartsDirectory(string path) : base(path)
        {
        }
    }
}
