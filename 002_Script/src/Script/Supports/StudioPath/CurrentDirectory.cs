/*
 * A path type of its own; its constructor only forwards the path.
 */
namespace Script.Supports.StudioPath
{
    public class CurrentDirectory : StudioPathBase<CurrentDirectory>
    {
        public CurrentDirectory(string path) : base(path)
        {
        }
    }
}
