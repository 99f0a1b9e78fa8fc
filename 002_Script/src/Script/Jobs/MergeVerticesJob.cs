/*
 * Welds duplicate vertices in one pass. Each vertex is keyed by its position rounded to CellSize
 * and compared with the merged vertices already in that cell. It joins the first match, or else it
 * becomes a new merged vertex. Matching uses the group's first normal, not its running sum.
 * Afterwards the normal sums are normalized and the index buffer is remapped. firstNormals and
 * normalSums are indexed in step with MergedVertices, so it must start empty.
 */
using System.Collections.Generic;
using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;

namespace Script.Jobs
{
    /// <summary>
    /// Merges vertices that fall in the same CellSize grid cell, have the same colour, and whose normals
    /// agree (dot above MergeDotThreshold; with SkipNormalCheck, position alone decides). Merged vertices
    /// get the normalized sum of their normals. Indices is rewritten in place to point into
    /// MergedVertices.
    /// </summary>
    [BurstCompile]
    public struct MergeVerticesJob : IJob
    {
        public NativeArray<VertexData> OriginalVertices;

        public NativeArray<int> Indices;

        public NativeList<VertexData> MergedVertices;

        public float CellSize;

        public float MergeDotThreshold;

        public bool SkipNormalCheck;

        public void Execute()
        {
            Dictionary<(long, long, long), List<int>> cells = new Dictionary<(long, long, long), List<int>>();
            List<Vector3> firstNormals = new List<Vector3>();
            List<Vector3> normalSums = new List<Vector3>();
            int[] remap = new int[OriginalVertices.Length];

            for (int i = 0; i < OriginalVertices.Length; i++)
            {
                VertexData vertex = OriginalVertices[i];
                Vector3 position = vertex.position;
                Vector3 normal = vertex.normal;
                (long, long, long) cell = ((long)System.Math.Round(position.x / CellSize), (long)System.Math.Round(position.y / CellSize), (long)System.Math.Round(position.z / CellSize));
                if (!cells.TryGetValue(cell, out List<int> candidates))
                {
                    candidates = new List<int>();
                    cells.Add(cell, candidates);
                }

                int target = -1;
                foreach (int candidate in candidates)
                {
                    // With SkipNormalCheck the colour is ignored too, and the first vertex in the
                    // cell is taken.
                    if (SkipNormalCheck
                        || (MergedVertices[candidate].colorCode == vertex.colorCode && Vector3.Dot(firstNormals[candidate], normal) > MergeDotThreshold))
                    {
                        target = candidate;
                        break;
                    }
                }

                if (target < 0)
                {
                    target = MergedVertices.Length;
                    // The first vertex of a group supplies every attribute of the merged vertex
                    // except the normal.
                    MergedVertices.Add(vertex);
                    firstNormals.Add(normal);
                    normalSums.Add(normal);
                    candidates.Add(target);
                }
                else
                {
                    normalSums[target] += normal;
                }
                remap[i] = target;
            }

            for (int i = 0; i < MergedVertices.Length; i++)
            {
                VertexData merged = MergedVertices[i];
                // A group whose normals cancel out gets a zero normal, because normalizing a
                // near-zero vector yields zero.
                merged.normal = (float3)normalSums[i].normalized;
                MergedVertices[i] = merged;
            }

            for (int i = 0; i < Indices.Length; i++)
            {
                // Every index must be below OriginalVertices.Length.
                Indices[i] = remap[Indices[i]];
            }
        }
    }
}
