/*
 * A path type of its own; its constructor only forwards the path.
 */
namespace Script.Supports.StudioPath
{
    public class NewPartsUpdatesDirectory : StudioPathBase<NewPartsUpdatesDirectory>
    {
        public NewPartsUpdatesDirectory(string path) : base(path)
        {
        }
    }
}
