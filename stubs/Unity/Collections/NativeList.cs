// Stand-in for Unity.Collections.NativeList<T>: a growable list in unmanaged memory. Copies share one buffer,
// as the engine's do, so a list passed by value and cleared is cleared for the caller too.
using System;
using System.Runtime.InteropServices;

namespace Unity.Collections
{
    public unsafe struct NativeList<T> : IDisposable where T : unmanaged
    {
        internal sealed class Buffer
        {
            public T* Ptr;
            public int Length;
            public int Capacity;
        }

        private readonly Buffer m_Buffer;

        /// <summary>
        /// The allocator argument is ignored here: memory always comes from NativeMemory and stays
        /// until Dispose, unlike Unity, which tracks memory by allocator and frees Temp allocations
        /// at the end of the frame.
        /// </summary>
        public NativeList(int initialCapacity, Allocator allocator)
        {
            m_Buffer = new Buffer();
            m_Buffer.Capacity = System.Math.Max(initialCapacity, 1);
            m_Buffer.Ptr = (T*)NativeMemory.Alloc((nuint)m_Buffer.Capacity, (nuint)sizeof(T));
        }

        public int Length => m_Buffer.Length;

        public bool IsCreated => m_Buffer != null && m_Buffer.Ptr != null;

        public T this[int index]
        {
            get
            {
                CheckIndex(index);
                return m_Buffer.Ptr[index];
            }
            set
            {
                CheckIndex(index);
                m_Buffer.Ptr[index] = value;
            }
        }

        public void Add(in T value)
        {
            if (m_Buffer.Length == m_Buffer.Capacity)
            {
                m_Buffer.Capacity *= 2;
                m_Buffer.Ptr = (T*)NativeMemory.Realloc(m_Buffer.Ptr, (nuint)m_Buffer.Capacity * (nuint)sizeof(T));
            }
            m_Buffer.Ptr[m_Buffer.Length++] = value;
        }

        public void Clear()
        {
            m_Buffer.Length = 0;
        }

        public NativeArray<T> AsArray()
        {
            return new NativeArray<T>(m_Buffer.Ptr, m_Buffer.Length);
        }

        internal void* GetUnsafePtrInternal()
        {
            return m_Buffer.Ptr;
        }

        public void Dispose()
        {
            if (m_Buffer != null && m_Buffer.Ptr != null)
            {
                NativeMemory.Free(m_Buffer.Ptr);
                m_Buffer.Ptr = null;
                m_Buffer.Length = 0;
                m_Buffer.Capacity = 0;
            }
        }

        private void CheckIndex(int index)
        {
            if ((uint)index >= (uint)m_Buffer.Length)
            {
                throw new IndexOutOfRangeException($"Index {index} is out of range of '{m_Buffer.Length}' Length.");
            }
        }
    }
}
