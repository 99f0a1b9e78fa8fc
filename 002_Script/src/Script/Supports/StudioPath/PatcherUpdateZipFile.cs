/*
 * A path type of its own; its constructor only forwards the path.
 */
namespace Script.Supports.StudioPath
{
    public class PatcherUpdateZipFile : StudioPathBase<PatcherUpdateZipFile>
    {
        public PatcherUpdateZipFile(string path) : base(path)
        {
        }
    }
}
