/*
 * Runs RecalculateTriangleNormalsJob synchronously over two triangles that share vertices 0 and 1,
 * then checks the normals written back into VertexData. The NativeLists are disposed by using
 * declarations when the test ends.
 */
using Script.Jobs;
using Studio.Application.Jobs.MeshProcessing;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using Xunit;

namespace Studio.Tests.LDraw
{
    public class MeshJobTests
    {
        [Fact]
        public void TriangleNormalsAreRecalculatedOnTheVertexData()
        {
            using var vertices = new NativeList<VertexData>(4, Allocator.Persistent);
            using var indices = new NativeList<int>(6, Allocator.Persistent);
            vertices.Add(new VertexData { position = new float3(0, 0, 0) });
            vertices.Add(new VertexData { position = new float3(1, 0, 0) });
            vertices.Add(new VertexData { position = new float3(0, 1, 0) });
            vertices.Add(new VertexData { position = new float3(0, 0, 1) });
            foreach (int index in new[] { 0, 1, 2, 0, 3, 1 })
            {
                indices.Add(index);
            }

            // Triangle (0,1,2) lies in the xy plane, so its normal is +z. Triangle (0,3,1) has
            // edges (0,0,1) and (1,0,0), whose cross product is +y.
            new RecalculateTriangleNormalsJob { Vertices = vertices.AsArray(), Indices = indices.AsArray() }.Run();

            Assert.Equal(1f, vertices[2].normal.z);
            // A vertex shared by both triangles keeps the normal of the last one.
            Assert.Equal(new[] { 0f, 1f, 0f }, new[] { vertices[0].normal.x, vertices[0].normal.y, vertices[0].normal.z });
        }
    }
}
