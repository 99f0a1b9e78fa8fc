// Stand-in for Unity.Collections.NativeArray<T>: a fixed-length view over unmanaged memory (here only as a
// view of a NativeList, which owns the memory).
using System;

namespace Unity.Collections
{
    public unsafe struct NativeArray<T> where T : unmanaged
    {
        private readonly T* m_Ptr;
        private readonly int m_Length;

        internal NativeArray(T* ptr, int length)
        {
            m_Ptr = ptr;
            m_Length = length;
        }

        public int Length => m_Length;

        public T this[int index]
        {
            get
            {
                if ((uint)index >= (uint)m_Length)
                {
                    throw new IndexOutOfRangeException($"Index {index} is out of range of '{m_Length}' Length.");
                }
                return m_Ptr[index];
            }
            set
            {
                if ((uint)index >= (uint)m_Length)
                {
                    throw new IndexOutOfRangeException($"Index {index} is out of range of '{m_Length}' Length.");
                }
                m_Ptr[index] = value;
            }
        }
    }
}
