/*
 * A path type of its own; its constructor only forwards the path.
 */
namespace Script.Supports.StudioPath
{
    public class AppDataDirectory : StudioPathBase<AppDataDirectory>
    {
        public AppDataDirectory(string path) : base(path)
        {
        }
    }
}
