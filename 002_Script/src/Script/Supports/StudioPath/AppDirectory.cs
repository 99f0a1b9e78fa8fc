/*
 * A path type of its own; its constructor only forwards the path.
 */
namespace Script.Supports.StudioPath
{
    public class AppDirectory : StudioPathBase<AppDirectory>
    {
        public AppDirectory(string path) : base(path)
        {
        }
    }
}
