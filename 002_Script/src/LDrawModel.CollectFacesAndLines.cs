/*
 * Builds the unmerged vertex and index lists for the model's mesh by walking its steps in two
 * passes. The first pass makes sure every child part's model is optimized, because the second pass
 * reads the optimized vertex, index and colour arrays those models keep. The second pass turns
 * lines, triangles and quads into entries in six caller-owned NativeLists and flattens children
 * through CollectChildPart. CollectChildPart either copies a child's arrays, transformed into this
 * model's space, or records a child that owns meshes in subPartsForDividingVertex. Every add
 * offsets its indices by the list's current length, so indices stay valid whatever the lists
 * already hold.
 */
using Script.Jobs;
using Unity.Collections;
using UnityEngine;

public partial class LDrawModel
{
    /// <summary>
    /// Gathers the geometry of the smooth mesh path in this model's space: its own lines, triangles
    /// and quads (a quad as two triangles), then each child part's optimized arrays moved by the
    /// part's transform. Every triangle gets three vertices of its own with the face normal, for
    /// MergeVerticesJob to merge. Colour 16 faces go to the plain lists, others to the coloured
    /// lists with their colour; a child placed in a colour other than 16 paints its plain faces with
    /// it. A mirrored child has its winding reversed. A child that built meshes is too large to
    /// merge and is kept as a dividing sub-part, as are the child's own dividing sub-parts.
    /// </summary>
    private void CollectFacesAndLines(
        NativeList<VertexData> triangleVertices, NativeList<int> triangleIndices,
        NativeList<VertexData> coloredTriangleVertices, NativeList<int> coloredTriangleIndices,
        NativeList<VertexData> edgeVertices, NativeList<int> edgeIndices,
        bool useMainPool)
    {
        // The profiler markers only time the two passes and do not affect the result.
        using (s_ProfilerMarkerCollectFacesAndLines.Auto())
        {
            using (s_ProfilerMarkerCollectFacesAndLinesChildren.Auto())
            {
                foreach (LDrawStep step in steps)
                {
                    foreach (LDrawPrimitive primitive in step.SubPrimitives)
                    {
                        // Only parts have a model; other primitives give null here and are
                        // skipped.
                        LDrawModel m = (primitive as LDrawPart)?.Model;
                        if (m != null && !m.IsOptimized)
                        {
                            // Optimizing first fills the arrays and mesh fields that
                            // CollectChildPart reads; useMainPool is passed through unchanged.
                            m.optimize(useMainPool);
                        }
                    }
                }
            }

            using (s_ProfilerMarkerCollectFacesAndLinesSelf.Auto())
            {
                foreach (LDrawStep step in steps)
                {
                    foreach (LDrawPrimitive primitive in step.SubPrimitives)
                    {
                        // Vertices are used in the order the primitive parsers stored them.
                        Vector3[] v = primitive.Vertices;
                        if (primitive is LDrawLine)
                        {
                            AddEdge(edgeVertices, edgeIndices, v[0], v[1]);
                        }
                        else if (primitive is LDrawTriangle)
                        {
                            AddTriangle(primitive.ColorCode, v[0], v[1], v[2], triangleVertices, triangleIndices, coloredTriangleVertices, coloredTriangleIndices);
                        }
                        else if (primitive is LDrawQuad)
                        {
                            // A quad v0 v1 v2 v3 is split along the v0-v2 diagonal into (v0,v1,v2)
                            // and (v2,v3,v0), and both triangles keep the quad's winding.
                            AddTriangle(primitive.ColorCode, v[0], v[1], v[2], triangleVertices, triangleIndices, coloredTriangleVertices, coloredTriangleIndices);
                            AddTriangle(primitive.ColorCode, v[2], v[3], v[0], triangleVertices, triangleIndices, coloredTriangleVertices, coloredTriangleIndices);
                        }
                        else if (primitive is LDrawPart)
                        {
                            // Any other primitive type, such as a comment, adds nothing.
                            CollectChildPart(primitive as LDrawPart, triangleVertices, triangleIndices, coloredTriangleVertices, coloredTriangleIndices, edgeVertices, edgeIndices);
                        }
                    }
                }
            }
        }
    }

    private void CollectChildPart(LDrawPart part,
        NativeList<VertexData> triangleVertices, NativeList<int> triangleIndices,
        NativeList<VertexData> coloredTriangleVertices, NativeList<int> coloredTriangleIndices,
        NativeList<VertexData> edgeVertices, NativeList<int> edgeIndices)
    {
        LDrawModel m = part.Model;
        // A part without a model contributes nothing.
        if (m == null)
        {
            return;
        }
        // Any built mesh keeps the child separate: none of its arrays are copied, and only the
        // part itself is recorded.
        if (m.meshForFace != null || m.meshForColoredFace != null || m.meshForEdge != null)
        {
            subPartsForDividingVertex.Add(part);
            return;
        }

        // The part's transform maps the child's points into this model's space.
        Matrix4x4 mat = part.TransformMatrix;
        if (m.m_vertexArray_edge != null)
        {
            // Edge indices are read in pairs, and a trailing odd index is ignored. Edges take no
            // colour from the part, because AddEdge sets their colour code.
            for (int i = 0; i + 1 < m.m_indexArray_edge.Length; i += 2)
            {
                AddEdge(edgeVertices, edgeIndices,
                    mat.MultiplyPoint3x4(m.m_vertexArray_edge[m.m_indexArray_edge[i]]),
                    mat.MultiplyPoint3x4(m.m_vertexArray_edge[m.m_indexArray_edge[i + 1]]));
            }
        }
        // Plain faces are passed with null colours so they take the part's colour, while coloured
        // faces keep their own. E.g. a child placed in colour 4 moves its plain faces into the
        // coloured lists with code 4, while a child placed in 16 keeps them plain.
        AddChildTriangles(part, mat, m.m_vertexArray_face, m.m_indexArray_face, null, triangleVertices, triangleIndices, coloredTriangleVertices, coloredTriangleIndices);
        AddChildTriangles(part, mat, m.m_vertexArray_coloredface, m.m_indexArray_coloredface, m.m_colorArray_coloredface, triangleVertices, triangleIndices, coloredTriangleVertices, coloredTriangleIndices);

        if (m.subPartsForDividingVertex != null)
        {
            foreach (LDrawPart dividingPart in m.subPartsForDividingVertex)
            {
                // Each nested dividing part is copied and re-based into this model's space, so its
                // matrix becomes this part's transform times its own.
                LDrawPart newSubPart = new LDrawPart(dividingPart, false, null);
                newSubPart.TransformMatrix = mat * newSubPart.TransformMatrix;
                // Inversion composes: an inverted part flips each nested flag, so two inversions
                // cancel out.
                if (part.IsInverted)
                {
                    newSubPart.IsInverted = !newSubPart.IsInverted;
                }
                // Only nested parts in colour 16 inherit this part's colour; the others keep their
                // own.
                if (newSubPart.ColorCode == 16)
                {
                    newSubPart.ColorCode = part.ColorCode;
                }
                subPartsForDividingVertex.Add(newSubPart);
            }
        }
    }

    /// <summary>
    /// A child's triangles; colors null means its plain faces, which take the part's colour.
    /// </summary>
    private static void AddChildTriangles(LDrawPart part, Matrix4x4 mat, Vector3[] vertices, int[] indices, int[] colors,
        NativeList<VertexData> triangleVertices, NativeList<int> triangleIndices,
        NativeList<VertexData> coloredTriangleVertices, NativeList<int> coloredTriangleIndices)
    {
        if (vertices == null || indices == null)
        {
            return;
        }
        // Only whole triples are walked; indices after the last full triple are skipped.
        for (int i = 0; i + 2 < indices.Length; i += 3)
        {
            int a = indices[i];
            int b = indices[i + 1];
            int c = indices[i + 2];
            // Swapping the first and third index reverses the winding for an inverted part, e.g.
            // (0,1,2) becomes (2,1,0).
            if (part.IsInverted)
            {
                (a, c) = (c, a);
            }
            // For coloured faces the colour is looked up by the first vertex index after the swap.
            int colorCode = colors == null ? part.ColorCode : colors[a];
            AddTriangle(colorCode, mat.MultiplyPoint3x4(vertices[a]), mat.MultiplyPoint3x4(vertices[b]), mat.MultiplyPoint3x4(vertices[c]),
                triangleVertices, triangleIndices, coloredTriangleVertices, coloredTriangleIndices);
        }
    }

    private static void AddTriangle(int colorCode, Vector3 a, Vector3 b, Vector3 c,
        NativeList<VertexData> triangleVertices, NativeList<int> triangleIndices,
        NativeList<VertexData> coloredTriangleVertices, NativeList<int> coloredTriangleIndices)
    {
        // Colour 16 selects the plain pair of lists and any other code the coloured pair; a
        // triangle's vertices and indices always go to the same pair.
        NativeList<VertexData> targetVertices = colorCode == 16 ? triangleVertices : coloredTriangleVertices;
        NativeList<int> targetIndices = colorCode == 16 ? triangleIndices : coloredTriangleIndices;
        VertexData va = new VertexData { position = a, colorCode = colorCode };
        VertexData vb = new VertexData { position = b, colorCode = colorCode };
        VertexData vc = new VertexData { position = c, colorCode = colorCode };
        // The three vertices are fresh copies for this triangle, so positions repeat across
        // triangles until they are merged.
        VertexData.CalculateNormal(ref va, ref vb, ref vc);
        // Indices are offset by the list's current length; e.g. a list that holds 6 vertices gets
        // indices 6, 7 and 8.
        int start = targetVertices.Length;
        targetVertices.Add(va);
        targetVertices.Add(vb);
        targetVertices.Add(vc);
        targetIndices.Add(start);
        targetIndices.Add(start + 1);
        targetIndices.Add(start + 2);
    }

    private static void AddEdge(NativeList<VertexData> edgeVertices, NativeList<int> edgeIndices, Vector3 a, Vector3 b)
    {
        int start = edgeVertices.Length;
        // Every edge vertex gets colour code 24, whatever the colour of the source line.
        edgeVertices.Add(new VertexData { position = a, colorCode = 24 });
        edgeVertices.Add(new VertexData { position = b, colorCode = 24 });
        edgeIndices.Add(start);
        edgeIndices.Add(start + 1);
    }
}
