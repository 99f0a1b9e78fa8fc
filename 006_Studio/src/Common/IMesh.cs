namespace Studio.Common
{
    /// <summary>
    /// A face or an edge: a few slots each holding the index of a vertex.
    /// </summary>
    public interface IMesh
    {
        void ChangeVertexIndex(int slot, int vertexIndex);

        void Invert();
    }
}
