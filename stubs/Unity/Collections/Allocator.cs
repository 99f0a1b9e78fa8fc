// Stand-in for Unity.Collections.Allocator: the kinds are kept for callers; all memory comes from the native heap.
namespace Unity.Collections
{
    public enum Allocator
    {
        Invalid = 0,
        None = 1,
        Temp = 2,
        TempJob = 3,
        Persistent = 4,
    }
}
