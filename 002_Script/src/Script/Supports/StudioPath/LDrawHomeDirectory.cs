/*
 * A path type of its own; its constructor only forwards the path.
 */
namespace Script.Supports.StudioPath
{
    public class LDrawHomeDirectory : StudioPathBase<LDrawHomeDirectory>
    {
        public LDrawHomeDirectory(string path) : base(path)
        {
        }
    }
}
