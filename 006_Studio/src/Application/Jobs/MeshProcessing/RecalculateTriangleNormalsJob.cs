using Script.Jobs;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;

namespace Studio.Application.Jobs.MeshProcessing
{
    /// <summary>
    /// This job loops through the triangles of a mesh and recalculates the face normals directly on the data
    /// </summary>
    [BurstCompile]
    public struct RecalculateTriangleNormalsJob : IJob
    {
        /// <summary>
        /// Indexed through Indices; a vertex shared by several triangles is overwritten by each, so
        /// the last triangle that references it decides its final normal.
        /// </summary>
        public NativeArray<VertexData> Vertices;
        public NativeArray<int> Indices;

        public void Execute()
        {
            // Steps by three, assuming Indices.Length is a multiple of three; a trailing partial
            // triangle would read past the end.
            for (int triIndex = 0; triIndex < Indices.Length; triIndex += 3)
            {
                int idx0 = Indices[triIndex];
                int idx1 = Indices[triIndex + 1];
                int idx2 = Indices[triIndex + 2];

                VertexData v0 = Vertices[idx0];
                VertexData v1 = Vertices[idx1];
                VertexData v2 = Vertices[idx2];

                VertexData.CalculateNormal(ref v0, ref v1, ref v2);

                // VertexData values are copies, so the results only land in the array once they
                // are written back here.
                Vertices[idx0] = v0;
                Vertices[idx1] = v1;
                Vertices[idx2] = v2;
            }
        }
    }
}
