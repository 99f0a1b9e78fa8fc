/*
 * Converts an LDraw model into indexed mesh data and writes the result back into the model's flat
 * position, index, normal and color arrays. CollectModelMeshInfo walks each step's primitives.
 * Lines become edges, and triangles and quads become faces, placed in a plain set (color 16) or a
 * colored set. Sub-parts either nest as child nodes or, inside a model whose path type is P, are
 * inlined from their models' prebuilt arrays. Each Vertex keeps parallel back-references, each
 * naming a mesh and the slot it fills there, and welding and copying rewrite face indices through
 * them. The tree is then transformed by ApplyMatrixAndIsInverted, collapsed in place by Flatten or
 * copied and split by vertex limit with Flatten(out), and written out by AssignToModel.
 */
using System.Collections.Generic;
using Studio.Common;
using UnityEngine;

public class LDrawTextureMeshInfo
{
    /// <summary>
    /// Vertices of faces whose color code is 16; faceList entries index into this list by position,
    /// so reordering it needs those indices rewritten, as SortAndMergeVertices does.
    /// </summary>
    public List<Vertex> vertexList;
    /// <summary>
    /// Line endpoints; each edgeList pair indexes into this list by position.
    /// </summary>
    public List<Vertex> vertexListForEdge;
    /// <summary>
    /// Vertices of faces with an explicit color, each carrying its own colorCode; coloredFaceList
    /// indexes into this list.
    /// </summary>
    public List<Vertex> coloredVertexList;
    /// <summary>
    /// Nested sub-part nodes from CollectModelMeshInfo, each holding its own matrix, inversion flag
    /// and ColorCode relative to this node; emptied by the in-place Flatten.
    /// </summary>
    public List<LDrawTextureMeshInfo> childList;
    /// <summary>
    /// Triangles over vertexList; AssignToModel and ApplyMatrixAndIsInverted cast the entries to
    /// Face.
    /// </summary>
    public List<IMesh> faceList;
    /// <summary>
    /// Edges over vertexListForEdge; entries are cast to Edge when read back.
    /// </summary>
    public List<IMesh> edgeList;
    public List<IMesh> coloredFaceList;
    /// <summary>
    /// Transform from this node into its parent's space; Flatten() applies a child's matrix to its
    /// vertices, and ApplyMatrixAndIsInverted folds it into positions and then resets it to
    /// identity.
    /// </summary>
    public Matrix4x4 matrix;
    /// <summary>
    /// When true, the winding of this node's faces is flipped when it is flattened into its parent
    /// or when transforms are applied.
    /// </summary>
    public bool isInverted;
    /// <summary>
    /// Set by CollectModelMeshInfo when a triangle or quad supplied texture UVs; not carried over
    /// by CopyWithoutChildren or either Flatten.
    /// </summary>
    public bool hasUV;
    public string modelFileName;
    /// <summary>
    /// 16 is LDraw's code for inheriting the parent's color and marks a node as uncolored; a
    /// sub-part node takes its part's color code, and Flatten uses it to decide whether the node's
    /// plain faces turn colored.
    /// </summary>
    public int ColorCode { get; set; } = 16;

    private bool IsColoredMesh => this.ColorCode != 16;

    /// <summary>
    /// Every list starts empty and non-null and the matrix starts at identity, so the other methods
    /// can append or iterate without null checks.
    /// </summary>
    public LDrawTextureMeshInfo()
    {
        this.vertexList = new List<Vertex>();
        this.faceList = new List<IMesh>();
        this.coloredVertexList = new List<Vertex>();
        this.coloredFaceList = new List<IMesh>();
        this.vertexListForEdge = new List<Vertex>();
        this.edgeList = new List<IMesh>();
        this.childList = new List<LDrawTextureMeshInfo>();
        this.matrix = Matrix4x4.identity;
        this.isInverted = false;
        this.hasUV = false;
    }

    /// <summary>
    /// Collect vertices of model. Recursivly call sub model.
    /// Note : The vertex order need to be clockwise to generate correct face.
    /// </summary>
    /// <param name="rootModel"></param>
    /// <param name="useMainPool">Whether or not to use the main Pool</param>
    public static LDrawTextureMeshInfo CollectModelMeshInfo(LDrawModel rootModel, bool useMainPool)
    {
        LDrawTextureMeshInfo meshInfo = new LDrawTextureMeshInfo();
        meshInfo.modelFileName = rootModel.FileName;
        // Running base indices for the three sets: a primitive's local indices are offset by the
        // count of vertices already appended to that set, and each counter must advance by exactly
        // the number of vertices added there.
        int faceVertexIndex = 0;
        int edgeVertexIndex = 0;
        int coloredFaceVertexIndex = 0;
        // make all models optimized first.
        for (int stepIndex = 0; stepIndex < rootModel.Steps.Count; stepIndex++)
        {
            // This first pass optimizes every non-null sub-part model that isn't optimized yet, so
            // the second pass, which may read a sub-part model's prebuilt arrays, sees them after
            // optimize has run.
            var subPrimitive = rootModel.Steps[stepIndex].SubPrimitives;
            for (int primIndex = 0; primIndex < subPrimitive.Count; primIndex++)
            {
                var prim = subPrimitive[primIndex];
                if(prim is LDrawPart)
                {
                    LDrawPart part = prim as LDrawPart;
                    if(part.Model != null)
                    {
                        // A model not yet optimized is optimized in place, and the inversion and
                        // determinant check below is skipped for it on this visit.
                        if(part.Model.IsOptimized == false)
                        {
                            part.Model.optimize(useMainPool);
                        }else if (part.IsInverted || (System.Math.Abs(part.Det) != 1f))
                        {
                            // An optimized model used by an inverted part, or by one whose
                            // transform determinant is not exactly 1 in magnitude (a scaling
                            // transform), is reloaded and optimized again, but only if it already
                            // holds a built face, edge or colored-face mesh.
                            if(part.Model.meshForFace != null || part.Model.meshForEdge !=null || part.Model.meshForColoredFace != null)
                            {
                                // The reload looks up the lowercased part name and keeps the
                                // model's LOD choice; the part's Model reference is replaced, so
                                // the second pass reads the new model.
                                part.Model = ModelLibrary.Instance.getModelForFileNameReload(part.PartName.ToLower(), part.Model.useLOD1);
                                part.Model.optimize(useMainPool); // optimize the model again
                            }
                        }
                    }
                }
            }
        }

        // Vertices, edges and faces come from the pools chosen by useMainPool; the same flag is
        // passed on to the recursion and to optimize.
        VertexPool vertexPool = VertexPool.GetPool(useMainPool);
        EdgePool edgePool = EdgePool.GetPool(useMainPool);
        FacePool facePool = FacePool.GetPool(useMainPool);
        for (int stepIndex = 0; stepIndex < rootModel.Steps.Count; stepIndex++)
        {
            var subPrimitive = rootModel.Steps[stepIndex].SubPrimitives;
            for(int primIndex = 0; primIndex < subPrimitive.Count; primIndex++)
            {
                var prim = subPrimitive[primIndex];
                var vertices = prim.Vertices;
                // A line becomes two fresh edge vertices and one edge; each vertex records the
                // edge and which of its two slots it fills, which SortAndMergeVertices later uses
                // to rewrite that slot after welding.
                if (prim is LDrawLine)
                {
                    Vertex v0_ = vertexPool.GenerateVertex(ref vertices[0],prim.ColorCode);   
                    Vertex v1_ = vertexPool.GenerateVertex(ref vertices[1],prim.ColorCode);
                    meshInfo.vertexListForEdge.Add(v0_);
                    meshInfo.vertexListForEdge.Add(v1_);
                    // Example: with edgeVertexIndex 4, the edge is (4,5) and the counter moves to
                    // 6.
                    Edge e = edgePool.GenerateEdge(edgeVertexIndex, edgeVertexIndex+1);
                    meshInfo.edgeList.Add(e);
                    edgeVertexIndex += 2;
                    v0_.refIMeshList.Add(e);
                    v0_.refVertexIndexList.Add(0);
                    v1_.refIMeshList.Add(e);
                    v1_.refVertexIndexList.Add(1);

                }
                else if (prim is LDrawTriangle)
                {
                    LDrawTriangle tri = prim as LDrawTriangle;
                    Vertex v0 = vertexPool.GenerateVertex(ref vertices[0],prim.ColorCode);
                    Vertex v1 = vertexPool.GenerateVertex(ref vertices[1],prim.ColorCode);
                    Vertex v2 = vertexPool.GenerateVertex(ref vertices[2],prim.ColorCode);
                    // Flat face normal from the corners in LDraw order; all three corners get it,
                    // and welding may later average it with matching neighbours.
                    Vector3 normal = Math.GetNormal(vertices[0], vertices[1], vertices[2]);
                    v0.normal = normal;
                    v1.normal = normal;
                    v2.normal = normal;
                    Face face;
                    // Color 16 goes to the plain set and any other code to the colored set; the
                    // vertices keep prim.ColorCode from GenerateVertex either way.
                    if (prim.ColorCode == 16)
                    {
                        meshInfo.vertexList.Add(v0);
                        meshInfo.vertexList.Add(v1);
                        meshInfo.vertexList.Add(v2);
                        // Example: faceVertexIndex 9 gives face (9,10,11), and the counter moves
                        // to 12.
                        face = facePool.GenerateFace(faceVertexIndex, faceVertexIndex+1, faceVertexIndex+2);
                        meshInfo.faceList.Add(face);
                        faceVertexIndex += 3;
                    }
                    else
                    {
                        meshInfo.coloredVertexList.Add(v0);
                        meshInfo.coloredVertexList.Add(v1);
                        meshInfo.coloredVertexList.Add(v2);
                        face = facePool.GenerateFace(coloredFaceVertexIndex, coloredFaceVertexIndex + 1, coloredFaceVertexIndex + 2);
                        meshInfo.coloredFaceList.Add(face);
                        coloredFaceVertexIndex += 3;
                    }
                    // UVs are copied only when the primitive has them, and one textured primitive
                    // sets hasUV for the whole node.
                    if (tri.HasUV)
                    {
                        v0.textureUV = tri.UVs[0];
                        v1.textureUV = tri.UVs[1];
                        v2.textureUV = tri.UVs[2];
                        meshInfo.hasUV = true;
                    }
                    v0.refIMeshList.Add(face);
                    v0.refVertexIndexList.Add(0);
                    v1.refIMeshList.Add(face);
                    v1.refVertexIndexList.Add(1);
                    v2.refIMeshList.Add(face);
                    v2.refVertexIndexList.Add(2);
                }
                else if (prim is LDrawQuad)
                {
                    LDrawQuad quad = prim as LDrawQuad;
                    Vertex v0 = vertexPool.GenerateVertex(ref vertices[0],prim.ColorCode);      //v0   v3   
                    Vertex v1 = vertexPool.GenerateVertex(ref vertices[1],prim.ColorCode);      //v1   v2   
                    Vertex v2 = vertexPool.GenerateVertex(ref vertices[2],prim.ColorCode);
                    Vertex v3 = vertexPool.GenerateVertex(ref vertices[3],prim.ColorCode);
                    // v1 -(v0)- v3
                    // |       /
                    // |     /   
                    // v2/
                    Vector3 normal_0 = Math.GetNormal(vertices[0], vertices[1], vertices[2]);
                    // The quad is split along the v0–v2 diagonal into (v0,v1,v2) and (v2,v3,v0),
                    // and each half gets its own flat normal.
                    Vector3 normal_1 = Math.GetNormal(vertices[2], vertices[3], vertices[0]);
                    // v0 and v2 lie on both halves and get the mean of the two normals, which is
                    // not renormalized here; v1 and v3 get only their own half's normal. For a
                    // planar quad the two normals match, so all four corners end up equal.
                    v0.normal = (normal_0 + normal_1) / 2;
                    v1.normal = normal_0;
                    v2.normal = v0.normal;
                    v3.normal = normal_1;
                    Face face0;
                    Face face1;
                    if (prim.ColorCode == 16)
                    {
                        // make v0 and v2 split
                        face0 = facePool.GenerateFace(faceVertexIndex, faceVertexIndex + 1, faceVertexIndex + 2);
                        // Example: faceVertexIndex 8 gives faces (8,9,10) and (10,11,8), and the
                        // counter moves to 12.
                        face1 = facePool.GenerateFace(faceVertexIndex + 2, faceVertexIndex + 3, faceVertexIndex);
                        meshInfo.vertexList.Add(v0);
                        meshInfo.vertexList.Add(v1);
                        meshInfo.vertexList.Add(v2);
                        meshInfo.vertexList.Add(v3);
                        meshInfo.faceList.Add(face0);
                        meshInfo.faceList.Add(face1);
                        faceVertexIndex += 4;
                    }
                    else
                    {
                        face0 = facePool.GenerateFace(coloredFaceVertexIndex, coloredFaceVertexIndex + 1, coloredFaceVertexIndex + 2);//v0 v1 v2
                        face1 = facePool.GenerateFace(coloredFaceVertexIndex + 2, coloredFaceVertexIndex + 3, coloredFaceVertexIndex);//v2 v3 v0
                        meshInfo.coloredVertexList.Add(v0);
                        meshInfo.coloredVertexList.Add(v1);
                        meshInfo.coloredVertexList.Add(v2);
                        meshInfo.coloredVertexList.Add(v3);
                        meshInfo.coloredFaceList.Add(face0);
                        meshInfo.coloredFaceList.Add(face1);
                        coloredFaceVertexIndex += 4;
                    }
                    if (quad.HasUV)
                    {
                        v0.textureUV = quad.UVs[0];
                        v1.textureUV = quad.UVs[1];
                        v2.textureUV = quad.UVs[2];
                        v3.textureUV = quad.UVs[3];
                        meshInfo.hasUV = true;
                    }
                    // v0 and v2 each register in both faces: v0 as slot 0 of face0 and slot 2 of
                    // face1, v2 as slot 2 of face0 and slot 0 of face1.
                    v0.refIMeshList.Add(face0);
                    v0.refVertexIndexList.Add(0);
                    v1.refIMeshList.Add(face0);
                    v1.refVertexIndexList.Add(1);
                    v2.refIMeshList.Add(face0);
                    v2.refVertexIndexList.Add(2);
                    v2.refIMeshList.Add(face1);
                    v2.refVertexIndexList.Add(0);
                    v3.refIMeshList.Add(face1);
                    v3.refVertexIndexList.Add(1);
                    v0.refIMeshList.Add(face1);
                    v0.refVertexIndexList.Add(2);
                }
                else if (prim is LDrawPart)
                {
                    LDrawPart part = prim as LDrawPart;
                    LDrawModel model = part.Model;
                    if(model != null)
                    {
                        // The path type is checked on the model being collected, not on the
                        // sub-part. Inside a model of type P, sub-parts are inlined from their
                        // prebuilt arrays; otherwise each sub-part with a model becomes a child
                        // node.
                        if (LDrawPathLibrary.Instance.getPathType(rootModel.FileName) != LDrawPathLibrary.PathType.P)
                        {
                            // The child is collected in its own local space, and its transform,
                            // inversion and color are stored on the node rather than applied to
                            // its vertices.
                            LDrawTextureMeshInfo child = LDrawTextureMeshInfo.CollectModelMeshInfo(model, useMainPool);
                            child.isInverted = part.IsInverted;
                            child.matrix = part.TransformMatrix;
                            child.ColorCode = part.ColorCode;
                            meshInfo.childList.Add(child);
                        }
                        else
                        {
                            // for P primitives, it only has vertices and triangle indexs, they totally match the LDrawTextureMeshInfo struct.

                            // before adjusting color.
                            Matrix4x4 matrix = part.TransformMatrix;
                            // Prebuilt arrays of the sub-part model in the layout AssignToModel
                            // writes: positions, index lists, normals in the uv arrays and
                            // per-vertex color codes.
                            Vector3[] edgeVertices = model.m_vertexArray_edge;
                            int[] edgeIndices = model.m_indexArray_edge;
                            Vector3[] faceVertices = model.m_vertexArray_face;
                            int[] faceIndices = model.m_indexArray_face;
                            Vector3[] faceUVs = model.m_uvArray_face;
                            Vector3[] coloredFaceVertices = model.m_vertexArray_coloredface;
                            int[] coloredFaceIndices = model.m_indexArray_coloredface;
                            Vector3[] coloredUVs = model.m_uvArray_coloredface;
                            int[] coloredFaceColor = model.m_colorArray_coloredface;

                            // set indivudal adjusted color
                            rootModel.AdjustStudColor(part);
                            // part.ColorCode is read only after the AdjustStudColor call above, so
                            // the edge and plain-face vertices below take the color as it stands
                            // after that call.
                            if(edgeVertices != null)
                            {
                                int edgeCount = model.m_vertexArray_edge.Length;
                                for (int i = 0; i < edgeCount; i++)
                                {
                                    // Positions are moved into this model's space with the part's
                                    // matrix before pooling.
                                    Vector3 v = matrix.MultiplyPoint3x4(edgeVertices[i]);
                                    Vertex v0 = vertexPool.GenerateVertex(ref v,part.ColorCode);
                                    meshInfo.vertexListForEdge.Add(v0);
                                }
                                int edgeIndcount = edgeIndices.Length;
                                for (int i = 0; i < edgeIndcount; i += 2)
                                {
                                    // Edge indices are local to the sub-part array, so they are
                                    // shifted by the count of edge vertices already present; with
                                    // 12 existing, local pair (0,3) becomes (12,15).
                                    int idx0 = edgeVertexIndex + edgeIndices[i];
                                    int idx1 = edgeVertexIndex + edgeIndices[i + 1];
                                    Edge edge = edgePool.GenerateEdge(idx0, idx1);
                                    meshInfo.edgeList.Add(edge);
                                    meshInfo.vertexListForEdge[idx0].refIMeshList.Add(edge);
                                    meshInfo.vertexListForEdge[idx0].refVertexIndexList.Add(0);
                                    meshInfo.vertexListForEdge[idx1].refIMeshList.Add(edge);
                                    meshInfo.vertexListForEdge[idx1].refVertexIndexList.Add(1);
                                }
                                // The counter advances only after the index loop, so the offsets
                                // above use the count from before this part.
                                edgeVertexIndex += edgeVertices.Length;
                            }

                            if (faceVertices != null)
                            {

                                int partColor = part.ColorCode;
                                List<Vertex> targetVertexArray;
                                List<IMesh> targetIMeshArray;
                                int targetInitIndex;
                                // The sub-part's plain faces join the plain set when the part
                                // color is 16 and the colored set otherwise, and use that set's
                                // running base index.
                                if (partColor == 16)
                                {
                                    targetVertexArray = meshInfo.vertexList;
                                    targetIMeshArray = meshInfo.faceList;
                                    targetInitIndex = faceVertexIndex;
                                }
                                else
                                {
                                    targetVertexArray = meshInfo.coloredVertexList;
                                    targetIMeshArray = meshInfo.coloredFaceList;
                                    targetInitIndex = coloredFaceVertexIndex;
                                }
                                int faceCount = faceVertices.Length;
                                for (int i = 0; i < faceCount; i++)
                                {
                                    Vector3 v = matrix.MultiplyPoint3x4(faceVertices[i]);
                                    Vertex v0;
                                    v0 = vertexPool.GenerateVertex(ref v,partColor);
                                    targetVertexArray.Add(v0);
                                }
                                int faceIndexCount = faceIndices.Length;
                                for (int i = 0; i < faceIndexCount; i += 3)
                                {
                                    // Example: with targetInitIndex 30, local triangle (2,5,7)
                                    // becomes face (32,35,37).
                                    int idx0 = targetInitIndex + faceIndices[i];
                                    int idx1 = targetInitIndex + faceIndices[i + 1];
                                    int idx2 = targetInitIndex + faceIndices[i + 2];
                                    Face vertexIndices = facePool.GenerateFace(idx0, idx1, idx2);
                                    targetIMeshArray.Add(vertexIndices);
                                    Vertex v0;
                                    Vertex v1;
                                    Vertex v2;
                                    // For an inverted part the face keeps idx0, idx1, idx2, but
                                    // the corners are registered in reverse, with idx2 as slot 0
                                    // and idx0 as slot 2. SortAndMergeVertices rewrites every slot
                                    // from these registrations, so the stored triangle ends up
                                    // with reversed winding.
                                    if (part.IsInverted)
                                    {
                                        v0 = targetVertexArray[idx2];
                                        v1 = targetVertexArray[idx1]; 
                                        v2 = targetVertexArray[idx0];
                                    }
                                    else
                                    {
                                        v0 = targetVertexArray[idx0];
                                        v1 = targetVertexArray[idx1];
                                        v2 = targetVertexArray[idx2]; 
                                    }
                                    v0.refIMeshList.Add(vertexIndices);
                                    v0.refVertexIndexList.Add(0);
                                    v1.refIMeshList.Add(vertexIndices);
                                    v1.refVertexIndexList.Add(1);
                                    v2.refIMeshList.Add(vertexIndices);
                                    v2.refVertexIndexList.Add(2);

                                    // p can not cover all conditions. they are shapes by stud. so here calculate the normal here.
                                    if (faceUVs != null)
                                    {
                                        // faceUVs is the model's m_uvArray_face, which
                                        // AssignToModel fills with normals; normals are recomputed
                                        // here from the transformed positions only when that array
                                        // exists.
                                        v0.normal = v1.normal = v2.normal = Math.GetNormal(v0.v, v1.v, v2.v);
                                    }
                                }
                                // Only the counter of the set that was targeted advances, by the
                                // number of vertices appended.
                                if (partColor == 16)
                                {
                                    faceVertexIndex += faceVertices.Length;
                                }
                                else
                                {
                                    coloredFaceVertexIndex += faceVertices.Length;
                                }
                            }

                            if (coloredFaceVertices != null)
                            {
                                int faceCount = coloredFaceVertices.Length;
                                for (int i = 0; i < faceCount; i++)
                                {
                                    Vector3 v = matrix.MultiplyPoint3x4(coloredFaceVertices[i]);
                                    // Colored vertices take their own per-vertex code from
                                    // m_colorArray_coloredface, not the part's ColorCode.
                                    Vertex v0 = vertexPool.GenerateVertex(ref v, coloredFaceColor[i]);
                                    meshInfo.coloredVertexList.Add(v0);
                                }
                                int faceIndcount = coloredFaceIndices.Length;
                                for (int i = 0; i < faceIndcount; i += 3)
                                {
                                    int idx0 = coloredFaceVertexIndex + coloredFaceIndices[i];
                                    int idx1 = coloredFaceVertexIndex + coloredFaceIndices[i + 1];
                                    int idx2 = coloredFaceVertexIndex + coloredFaceIndices[i + 2];
                                    Face vertexIndices = facePool.GenerateFace(idx0, idx1, idx2);
                                    
                                    Vertex v0;
                                    Vertex v1;
                                    Vertex v2;
                                    // Inverted parts get the same reversed registration as in the
                                    // plain-face loop above.
                                    if (part.IsInverted)
                                    {
                                        v0 = meshInfo.coloredVertexList[idx2];
                                        v1 = meshInfo.coloredVertexList[idx1]; 
                                        v2 = meshInfo.coloredVertexList[idx0];
                                       
                                    }
                                    else
                                    {
                                        v0 = meshInfo.coloredVertexList[idx0];
                                        v1 = meshInfo.coloredVertexList[idx1];
                                        v2 = meshInfo.coloredVertexList[idx2]; 
                                    }
                                    meshInfo.coloredFaceList.Add(vertexIndices);
                                    v0.refIMeshList.Add(vertexIndices);
                                    v0.refVertexIndexList.Add(0);
                                    v1.refIMeshList.Add(vertexIndices);
                                    v1.refVertexIndexList.Add(1);
                                    v2.refIMeshList.Add(vertexIndices);
                                    v2.refVertexIndexList.Add(2);
                                    // colored face will not used to stub color but for likepart(parpJIS)
                                    v0.normal = v1.normal = v2.normal = Math.GetNormal(v0.v, v1.v, v2.v);
                                }
                                // As with edges, the counter advances after the index loop;
                                // colored triangle normals above are recomputed in every case,
                                // unlike plain faces, which depend on faceUVs.
                                coloredFaceVertexIndex += coloredFaceVertices.Length;
                            }
                        }
                    }
                }
            }
        }
        // Welding runs on this node's own lists; child nodes were welded by their own recursive
        // calls.
        meshInfo.SortAndMergeVertices();
        return meshInfo;
    }

    /// <summary>
    /// Sort vertices to merge vertices pased on its location.
    /// </summary>
    private void SortAndMergeVertices()
    {
        // Sorting with Vertex.compare at a 0.001 tolerance groups the vertices that isEqual treats
        // as equal; the merge loops below scan forward only while neighbours stay equal.
        this.vertexList.Sort((Vertex x, Vertex y) => {
            return x.compare(ref y, 0.001f);
        });
        this.vertexListForEdge.Sort((Vertex x, Vertex y) => {
            return x.compare(ref y, 0.001f);
        });
        this.coloredVertexList.Sort((Vertex x, Vertex y) => {
            return x.compare(ref y, 0.001f);
        });
        Vertex vertex = null;
        Vector3 avgNormal;
        bool hasMerged = false;
        // Plain set: a run of coincident vertices is welded into its first live member, but only
        // partners whose normal has a dot product above VECTOR_MERGE_DOT_VALUE with that member;
        // the rest stay separate, so hard creases keep distinct normals.
        for (int i = 0; i < this.vertexList.Count - 1; i++)
        {
            vertex = this.vertexList[i];
            // A vertex emptied by an earlier merge has no references left, so it is skipped here
            // and removed after the loop.
            if(vertex.refVertexIndexList.Count == 0)
            {
                continue;
            }
            avgNormal = vertex.normal;
            hasMerged = false;
            for (int k = i + 1; k < this.vertexList.Count; k++)
            {
                if(vertexList[k].isEqual(ref vertex, 0.001f) == false)
                {
                    break;
                }
                // The dot test uses the first vertex's original normal, not the running sum.
                // Example: normals (0,1,0) and (0.6,0.8,0) have a dot of 0.8; if that passes, the
                // sum (0.6,1.8,0) is normalized into the welded normal.
                if(vertexList[k].refVertexIndexList.Count != 0 && Vector3.Dot(vertex.normal, vertexList[k].normal) > LDrawModel.VECTOR_MERGE_DOT_VALUE)
                {
                    avgNormal += vertexList[k].normal;
                    // Appending the partner's mesh and slot lists together keeps the two lists
                    // parallel, and clearing them marks the partner for removal.
                    vertex.refIMeshList.AddRange(vertexList[k].refIMeshList);
                    vertex.refVertexIndexList.AddRange(vertexList[k].refVertexIndexList);
                    vertexList[k].refIMeshList.Clear();
                    vertexList[k].refVertexIndexList.Clear();
                    hasMerged = true;
                }
            }
            if(hasMerged == true)
            {
                vertex.normal = avgNormal.normalized;
            }
        }
        // Every unreferenced vertex is dropped, so the positions of the survivors shift.
        this.vertexList.RemoveAll((Vertex item) => { return item.refVertexIndexList.Count == 0; });
        // Each surviving vertex writes its new list position into every mesh slot it is registered
        // for, which re-points the faces after welding and removal. Example: a vertex now at 5,
        // registered as slot 1 of a face, sets that face's second index to 5.
        for (int i = 0; i < this.vertexList.Count; i++)
        {
            for(int k = 0; k < this.vertexList[i].refIMeshList.Count; k++)
            {
                this.vertexList[i].refIMeshList[k].ChangeVertexIndex(this.vertexList[i].refVertexIndexList[k], i);
            }
        }

        // Edge vertices are welded by position alone, with no normal or color check.
        for (int i = 0; i < this.vertexListForEdge.Count - 1; i++)
        {
           vertex = this.vertexListForEdge[i];
           if(vertex.refVertexIndexList.Count == 0)
           {
               continue;
           }
           for(int k = i + 1; k < this.vertexListForEdge.Count; k++)
           {
               if(vertexListForEdge[k].isEqual(ref vertex, 0.001f) == false)
               {
                   break;
               }
               vertex.refIMeshList.AddRange(vertexListForEdge[k].refIMeshList);
               vertex.refVertexIndexList.AddRange(vertexListForEdge[k].refVertexIndexList);
               vertexListForEdge[k].refIMeshList.Clear();
               vertexListForEdge[k].refVertexIndexList.Clear();
               // Setting i to k-1 makes the outer loop resume at the last merged vertex, which is
               // now empty and skipped, so the run isn't scanned again.
               i = k - 1;
           }
        }

        // Same removal and re-indexing as for the plain set.
        this.vertexListForEdge.RemoveAll((Vertex item) => { return item.refVertexIndexList.Count == 0; });
        for (int i = 0; i < this.vertexListForEdge.Count; i++)
        {
            for (int k = 0; k < this.vertexListForEdge[i].refIMeshList.Count; k++)
            {
                this.vertexListForEdge[i].refIMeshList[k].ChangeVertexIndex(this.vertexListForEdge[i].refVertexIndexList[k], i);
            }
        }
        
        // Colored set: as for the plain set, but a partner must also have the same colorCode, so
        // differently colored faces meeting at a point keep separate vertices.
        for (int i = 0; i < this.coloredVertexList.Count - 1; i++)
        {
            vertex = this.coloredVertexList[i];
            if(vertex.refVertexIndexList.Count == 0)
            {
                continue;
            }
            hasMerged = false;
            avgNormal = vertex.normal;
            for (int k = i + 1; k < this.coloredVertexList.Count; k++)
            {
                if(this.coloredVertexList[k].isEqual(ref vertex, 0.001f) == false)
                {
                    break;
                }
                if(this.coloredVertexList[k].refVertexIndexList.Count != 0 && vertex.colorCode == this.coloredVertexList[k].colorCode && Vector3.Dot(vertex.normal, this.coloredVertexList[k].normal) > LDrawModel.VECTOR_MERGE_DOT_VALUE)
                {
                    avgNormal += this.coloredVertexList[k].normal;
                    vertex.refIMeshList.AddRange(this.coloredVertexList[k].refIMeshList);
                    vertex.refVertexIndexList.AddRange(this.coloredVertexList[k].refVertexIndexList);
                    this.coloredVertexList[k].refIMeshList.Clear();
                    this.coloredVertexList[k].refVertexIndexList.Clear();
                    hasMerged = true;
                }
            }
            if (hasMerged == true)
            {
                vertex.normal = avgNormal.normalized;
            }
        }
        this.coloredVertexList.RemoveAll((Vertex item) => { return item.refVertexIndexList.Count == 0; });
        for (int i = 0; i < this.coloredVertexList.Count; i++)
        {
            for (int k = 0; k < this.coloredVertexList[i].refIMeshList.Count; k++)
            {
                this.coloredVertexList[i].refIMeshList[k].ChangeVertexIndex(this.coloredVertexList[i].refVertexIndexList[k], i);
            }
        }
    }

    /// <summary>
    /// Bakes this node's transform, composed under parentMatrix, into the positions of all three
    /// sets and then into the children. It flips face winding when the combined inversion is set,
    /// and resets matrix and isInverted so a second call adds nothing more from this node.
    /// </summary>
    public void ApplyMatrixAndIsInverted(Matrix4x4 parentMatrix, bool parentIsInverted)
    {
        // parentMatrix is applied after this node's own matrix, so a child receives the whole
        // chain from the root.
        Matrix4x4 m_ = parentMatrix * this.matrix;
        bool invert = parentIsInverted;
        // Inversion combines by exclusive-or: an inverted child of an inverted parent ends up
        // unflipped.
        if (this.isInverted)
        {
            invert = !invert;
        }
        List<Vertex> targetVertexList = null;
        List<IMesh> targetFaceList = null;
        // Passes 0, 1 and 2 cover the plain faces, the colored faces and the edges with one shared
        // body.
        for (int i = 0; i < 3; i++)
        {
            switch (i)
            {
                case 0:
                    targetVertexList = this.vertexList;
                    targetFaceList = this.faceList;
                    break;
                case 1:
                    targetVertexList = this.coloredVertexList;
                    targetFaceList = this.coloredFaceList;
                    break;
                case 2:
                    targetVertexList = this.vertexListForEdge;
                    targetFaceList = this.edgeList;
                    break;
                default:
                    break;
            }
            bool invertTmp = invert;
            foreach (var v in targetVertexList)
            {
                v.v = m_.MultiplyPoint3x4(v.v);
            }
            // Edges in pass 2 are only transformed; triangles are flipped if needed and get fresh
            // flat normals.
            if(i < 2)
            {
                foreach (var face in targetFaceList)
                {
                    if (invertTmp)
                    {
                        face.Invert();
                    }
                    Face face_ = face as Face;
                    Vertex v0 = targetVertexList[face_.vertexIndexes[0]];
                    Vertex v1 = targetVertexList[face_.vertexIndexes[1]];
                    Vertex v2 = targetVertexList[face_.vertexIndexes[2]];
                    // Each face writes its normal to all three corners, so a vertex shared by
                    // several faces ends with the normal of the last such face in the list,
                    // replacing any welded average.
                    v0.normal = v1.normal = v2.normal = Math.GetNormal(v0.v, v1.v, v2.v);
                }
            }
        }
        // Children get the composed matrix and the combined inversion, and compose their own
        // matrix in their call.
        foreach (var child in this.childList)
        {
            child.ApplyMatrixAndIsInverted(m_, invert);
        }
        this.matrix = Matrix4x4.identity;
        this.isInverted = false;
    }

    /// <summary>
    /// Appends copies of the three vertex and index sets of other to this node and leaves other
    /// unchanged; children, matrix, inversion, ColorCode and hasUV are not copied.
    /// </summary>
    public void CopyWithoutChildren(LDrawTextureMeshInfo other)
    {
        List<Vertex> targetVertexList = null;
        List<IMesh> targetFaceList = null;
        List<Vertex> otherVertexList = null; ;
        List<IMesh> otherFaceList = null; ;
        for (int i = 0; i < 3; i++)
        {
            switch (i)
            {
                case 0:
                    targetVertexList = this.vertexList;
                    targetFaceList = this.faceList;
                    otherVertexList = other.vertexList;
                    otherFaceList = other.faceList;
                    break;
                case 1:
                    targetVertexList = this.coloredVertexList;
                    targetFaceList = this.coloredFaceList;
                    otherVertexList = other.coloredVertexList;
                    otherFaceList = other.coloredFaceList;
                    break;
                case 2:
                    targetVertexList = this.vertexListForEdge;
                    targetFaceList = this.edgeList;
                    otherVertexList = other.vertexListForEdge;
                    otherFaceList = other.edgeList;
                    break;
                default:
                    break;
            }
            // Indices from other are shifted by this set's size before the append; with 10
            // vertices here, face (0,1,2) of other becomes (10,11,12).
            int indexOffset = targetVertexList.Count;
            foreach (var v in otherVertexList)
            {
                // New Vertex objects get the position, color, normal and UV; back-references are
                // rebuilt from the copied faces below rather than copied, so the two nodes don't
                // share references.
                Vertex v_ = new Vertex(ref v.v, v.colorCode);
                v_.normal = v.normal;
                v_.textureUV = v.textureUV;
                targetVertexList.Add(v_);
            }
            // Pass 2 is the edge set and uses two-index Edge objects; the other passes use
            // three-index Face objects.
            if (i == 2)
            {
                foreach (var face in otherFaceList)
                {
                    Edge face_ = face as Edge;
                    Edge face__ = new Edge(face_.vertexIndexes[0] + indexOffset, face_.vertexIndexes[1] + indexOffset);
                    targetFaceList.Add(face__);
                    Vertex v0 = targetVertexList[face__.vertexIndexes[0]];
                    Vertex v1 = targetVertexList[face__.vertexIndexes[1]];
                    v0.refIMeshList.Add(face__);
                    v0.refVertexIndexList.Add(0);
                    v1.refIMeshList.Add(face__);
                    v1.refVertexIndexList.Add(1);
                }
            }
            else
            {
                foreach (var face in otherFaceList)
                {
                    Face face_ = face as Face;
                    Face face__ = new Face(face_.vertexIndexes[0] + indexOffset, face_.vertexIndexes[1] + indexOffset, face_.vertexIndexes[2] + indexOffset);
                    targetFaceList.Add(face__);
                    Vertex v0 = targetVertexList[face__.vertexIndexes[0]];
                    Vertex v1 = targetVertexList[face__.vertexIndexes[1]];
                    Vertex v2 = targetVertexList[face__.vertexIndexes[2]];
                    v0.refIMeshList.Add(face__);
                    v0.refVertexIndexList.Add(0);
                    v1.refIMeshList.Add(face__);
                    v1.refVertexIndexList.Add(1);
                    v2.refIMeshList.Add(face__);
                    v2.refVertexIndexList.Add(2);
                }
            }
        }
    }
 
    /// <summary>
    /// Merges the whole child tree into this node in place, moving the children's Vertex and mesh
    /// objects rather than copying them; vertices are not welded here.
    /// </summary>
    public void Flatten()
    {
        foreach (var child in this.childList)
        {
            // Grandchildren are folded into the child first, so the child's matrix below also
            // reaches their already transformed vertices.
            if(child.childList.Count != 0)
            {
                child.Flatten();
            }
            // Each offset is taken before the child's vertices are appended, and every index moved
            // across is shifted by it.
            int edgeVertexIndexOffset = this.vertexListForEdge.Count;
            foreach (var v in child.vertexListForEdge)
            {
                // Only positions are transformed; normals are left as they were.
                v.v = child.matrix.MultiplyPoint3x4(v.v);
                this.vertexListForEdge.Add(v);
            }
            foreach (var edge in child.edgeList)
            {
                Edge edge_ = edge as Edge;
                edge_.AddVertexIndex(edgeVertexIndexOffset);
                this.edgeList.Add(edge_);
            }
            // A colored child's plain faces move into this node's colored set, and each of their
            // vertices takes the child's ColorCode.
            if (child.IsColoredMesh)
            {
                int vertexIndexOffset = this.coloredVertexList.Count;
                foreach (var v in child.vertexList)
                {
                    v.colorCode = child.ColorCode;
                    v.v = child.matrix.MultiplyPoint3x4(v.v);
                    this.coloredVertexList.Add(v);
                }
                foreach (var face in child.faceList)
                {
                    Face face_ = face as Face;
                    face_.AddVertexIndex(vertexIndexOffset);
                    // Winding is flipped per face for an inverted child; since grandchildren are
                    // folded in first, two inversions along a chain cancel.
                    if (child.isInverted)
                    {
                        face_.Invert();
                    }
                    this.coloredFaceList.Add(face_);
                }

            }
            else
            {
                // An uncolored child's plain faces stay plain and keep their vertices' color
                // codes.
                int vertexIndexOffset = this.vertexList.Count;
                foreach (var v in child.vertexList)
                {
                    v.v = child.matrix.MultiplyPoint3x4(v.v);
                    this.vertexList.Add(v);
                }
                foreach (var face in child.faceList)
                {
                    Face face_ = face as Face;
                    face_.AddVertexIndex(vertexIndexOffset);
                    if (child.isInverted)
                    {
                        face_.Invert();
                    }
                    this.faceList.Add(face_);
                }
            }
            // must come after the others to get the right index.
            int coloredVertexIndexOffset = this.coloredVertexList.Count;
            // Example: with 20 colored vertices here and a colored child that just added 8 plain
            // vertices to this set, the child's own colored faces start at offset 28.
            foreach (var v in child.coloredVertexList)
            {
                v.v = child.matrix.MultiplyPoint3x4(v.v);
                this.coloredVertexList.Add(v);
            }
            foreach (var face in child.coloredFaceList)
            {
                Face face_ = face as Face;
                face_.AddVertexIndex(coloredVertexIndexOffset);
                if (child.isInverted)
                {
                    face_.Invert();
                }
                this.coloredFaceList.Add(face_);
            }
        }
        // The children are dropped; their Vertex and mesh objects now sit in this node's lists and
        // were changed in place.
        this.childList.Clear();
    }

    /// <summary>
    /// Builds a flattened copy of this subtree without changing it, returning the main node and, in
    /// siblingList, any nodes split off; siblingList stays null when nothing was split off. Child
    /// matrices and isInverted are not read, so positions are taken as stored.
    /// </summary>
    public LDrawTextureMeshInfo Flatten(out List<LDrawTextureMeshInfo> siblingList)
    {
        siblingList = null;
        LDrawTextureMeshInfo result = new LDrawTextureMeshInfo();
        result.ColorCode = this.ColorCode;
        result.modelFileName = this.modelFileName;
        // The result starts with copies of this node's own geometry.
        result.CopyWithoutChildren(this);
        foreach (var child in this.childList)
        {
            List<LDrawTextureMeshInfo> childSiblingList = null;
            // Each child is flattened first, so its siblings and its vertex counts are known
            // before deciding where it goes.
            LDrawTextureMeshInfo childFlatten = child.Flatten(out childSiblingList);
            // A colored child is never merged into the result; it becomes a separate welded
            // sibling that keeps its own ColorCode.
            if(child.IsColoredMesh)
            {
                if(siblingList == null)
                {
                    siblingList = new List<LDrawTextureMeshInfo>();
                }
                childFlatten.SortAndMergeVertices();
                siblingList.Add(childFlatten);
            }else if(result.vertexList.Count + childFlatten.vertexList.Count > LDrawModel.MaxVertexCount || result.coloredVertexList.Count + childFlatten.coloredVertexList.Count > LDrawModel.MaxVertexCount || result.vertexListForEdge.Count + childFlatten.vertexListForEdge.Count > LDrawModel.MaxVertexCount)
            {
                // When adding the child would push any set past MaxVertexCount, the current result
                // is welded and set aside as a sibling, and the child's flattened node becomes the
                // new result. Example: with limit L, a result of L-10 plain vertices and a child
                // of 20 starts a new result.
                if (siblingList == null)
                {
                    siblingList = new List<LDrawTextureMeshInfo>();
                }
                siblingList.Add(result);
                result.SortAndMergeVertices();
                // After this swap, the ColorCode and modelFileName of the returned node are the
                // child's.
                result = childFlatten;
            }
            else
            {
                // Otherwise the child's geometry is appended as copies, with indices offset.
                result.CopyWithoutChildren(childFlatten);
            }
            // Siblings produced deeper in the tree are passed up, and the child's list is reused
            // when this level has none yet.
            if(childSiblingList != null)
            {
                if(siblingList == null)
                {
                    siblingList = childSiblingList;
                }
                else
                {
                    siblingList.AddRange(childSiblingList);
                }
            }
        }
        // Welds the final result; nodes set aside as siblings were welded when they were split
        // off.
        result.SortAndMergeVertices();//this location is more effective
        return result;
    }

    /// <summary>
    /// Writes this node's three sets into the model's flat arrays, replacing them; children are not
    /// read. Indices are written as they stand, so they must already point at positions in these
    /// lists.
    /// </summary>
    public void AssignToModel(LDrawModel model)
    {
        model.m_vertexArray_edge = new Vector3[this.vertexListForEdge.Count];
        // Each edge takes two index entries and each triangle three, so 5 faces give a 15-entry
        // index array.
        model.m_indexArray_edge = new int[this.edgeList.Count * 2];
        model.m_vertexArray_face = new Vector3[this.vertexList.Count];
        model.m_indexArray_face = new int[this.faceList.Count * 3];
        // m_uvArray_face and m_uvArray_coloredface receive vertex normals; texture coordinates go
        // only to m_textureUVArray_face, and the colored set has no such array.
        model.m_uvArray_face= new Vector3[this.vertexList.Count];
        model.m_textureUVArray_face = new Vector2[this.vertexList.Count];
        model.m_vertexArray_coloredface = new Vector3[this.coloredVertexList.Count];
        model.m_indexArray_coloredface = new int[this.coloredFaceList.Count * 3];
        model.m_uvArray_coloredface = new Vector3[this.coloredVertexList.Count];
        model.m_colorArray_coloredface = new int[this.coloredVertexList.Count];
 

        for (int i = 0; i < model.m_vertexArray_edge.Length; i++)
        {
            model.m_vertexArray_edge[i] = this.vertexListForEdge[i].v;
        }
        // Edge i fills entries 2i and 2i+1.
        for (int i = 0; i < this.edgeList.Count; i++)
        {
            model.m_indexArray_edge[i * 2] = (this.edgeList[i] as Edge).vertexIndexes[0];
            model.m_indexArray_edge[i * 2 + 1] = (this.edgeList[i] as Edge).vertexIndexes[1];
        }
        for (int i = 0; i < model.m_vertexArray_face.Length; i++)
        {
            model.m_vertexArray_face[i] = this.vertexList[i].v;
            // Normals go into the uv array, which CollectModelMeshInfo reads back as faceUVs.
            model.m_uvArray_face[i] = this.vertexList[i].normal;
            model.m_textureUVArray_face[i] = this.vertexList[i].textureUV;
        }
        // Face i fills entries 3i to 3i+2 in stored slot order, so any earlier winding flip is
        // kept.
        for (int i = 0; i < this.faceList.Count; i++)
        {
            model.m_indexArray_face[i * 3] = (this.faceList[i] as Face).vertexIndexes[0];
            model.m_indexArray_face[i * 3 + 1] = (this.faceList[i] as Face).vertexIndexes[1];
            model.m_indexArray_face[i * 3 + 2] = (this.faceList[i] as Face).vertexIndexes[2];
        }
        for (int i = 0; i < model.m_vertexArray_coloredface.Length; i++)
        {
            model.m_vertexArray_coloredface[i] = this.coloredVertexList[i].v;
            model.m_uvArray_coloredface[i] = this.coloredVertexList[i].normal;
            // Color codes line up with positions by index.
            model.m_colorArray_coloredface[i] = this.coloredVertexList[i].colorCode;
        }
        for (int i = 0; i < this.coloredFaceList.Count; i++)
        {
            model.m_indexArray_coloredface[i * 3] = (this.coloredFaceList[i] as Face).vertexIndexes[0];
            model.m_indexArray_coloredface[i * 3 + 1] = (this.coloredFaceList[i] as Face).vertexIndexes[1];
            model.m_indexArray_coloredface[i * 3 + 2] = (this.coloredFaceList[i] as Face).vertexIndexes[2];
        }
    }
}
