/*
 * A separate path type whose constructor only forwards the given path string.
 */
namespace Script.Supports.StudioPath
{
    public class CachedContestSubmodelPartsDirectory : StudioPathBase<CachedContestSubmodelPartsDirectory>
    {
        public CachedContestSubmodelPartsDirectory(string path) : base(path)
        {
        }
    }
}
