/*
 * A path type of its own; its constructor only forwards the path.
 */
namespace Script.Supports.StudioPath
{
    public class TemporaryCacheDirectory : StudioPathBase<TemporaryCacheDirectory>
    {
        public TemporaryCacheDirectory(string path) : base(path)
        {
        }
    }
}
