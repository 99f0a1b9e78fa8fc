/*
 * A path type of its own; its constructor only forwards the path.
 */
namespace Script.Supports.StudioPath
{
    public class CustomColliderDirectory : StudioPathBase<CustomColliderDirectory>
    {
        public CustomColliderDirectory(string path) : base(path)
        {
        }
    }
}
