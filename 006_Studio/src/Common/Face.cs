namespace Studio.Common
{
    /// <summary>
    /// A triangle as three vertex indices, wound counter-clockwise seen from its front.
    /// </summary>
    public class Face : IMesh
    {
        public int[] vertexIndexes = new int[3];

        public Face(int a, int b, int c)
        {
            Set(a, b, c);
        }

        internal void Set(int a, int b, int c)
        {
            vertexIndexes[0] = a;
            vertexIndexes[1] = b;
            vertexIndexes[2] = c;
        }

        public void ChangeVertexIndex(int slot, int vertexIndex)
        {
            vertexIndexes[slot] = vertexIndex;
        }

        /// <summary>
        /// Swaps the first and last index, which flips the winding.
        /// </summary>
        public void Invert()
        {
            int first = vertexIndexes[0];
            vertexIndexes[0] = vertexIndexes[2];
            vertexIndexes[2] = first;
        }

        public void AddVertexIndex(int offset)
        {
            for (int i = 0; i < vertexIndexes.Length; i++)
            {
                vertexIndexes[i] += offset;
            }
        }
    }
}
