// Stand-in for Unity.Collections.LowLevel.Unsafe.NativeListUnsafeUtility: the raw pointer of a NativeList.
namespace Unity.Collections.LowLevel.Unsafe
{
    public static unsafe class NativeListUnsafeUtility
    {
        public static void* GetUnsafePtr<T>(this NativeList<T> list) where T : unmanaged
        {
            return list.GetUnsafePtrInternal();
        }
    }
}
