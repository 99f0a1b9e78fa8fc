namespace Studio.Common
{
    /// <summary>
    /// A line between two vertices, as two vertex indices.
    /// </summary>
    public class Edge : IMesh
    {
        public int[] vertexIndexes = new int[2];

        public Edge(int a, int b)
        {
            Set(a, b);
        }

        internal void Set(int a, int b)
        {
            vertexIndexes[0] = a;
            vertexIndexes[1] = b;
        }

        public void ChangeVertexIndex(int slot, int vertexIndex)
        {
            vertexIndexes[slot] = vertexIndex;
        }

        /// <summary>
        /// An edge has no winding; it only swaps its ends.
        /// </summary>
        public void Invert()
        {
            int first = vertexIndexes[0];
            vertexIndexes[0] = vertexIndexes[1];
            vertexIndexes[1] = first;
        }

        public void AddVertexIndex(int offset)
        {
            vertexIndexes[0] += offset;
            vertexIndexes[1] += offset;
        }
    }
}
