/*
 * A path type of its own; its constructor only forwards the path.
 */
namespace Script.Supports.StudioPath
{
    public class PatcherDirectory : StudioPathBase<PatcherDirectory>
    {
        public PatcherDirectory(string path) : base(path)
        {
        }
    }
}
