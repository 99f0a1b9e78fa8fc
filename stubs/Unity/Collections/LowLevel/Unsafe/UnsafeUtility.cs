// Stand-in for Unity.Collections.LowLevel.Unsafe.UnsafeUtility: raw memory copies.
using System;

namespace Unity.Collections.LowLevel.Unsafe
{
    public static unsafe class UnsafeUtility
    {
        public static void MemCpy(void* destination, void* source, long size)
        {
            Buffer.MemoryCopy(source, destination, size, size);
        }

        // Copies count elements of elementSize bytes, stepping destinationStride and sourceStride bytes.
        public static void MemCpyStride(void* destination, int destinationStride, void* source, int sourceStride, int elementSize, int count)
        {
            byte* dst = (byte*)destination;
            byte* src = (byte*)source;
            for (int i = 0; i < count; i++)
            {
                Buffer.MemoryCopy(src + (long)i * sourceStride, dst + (long)i * destinationStride, elementSize, elementSize);
            }
        }
    }
}
