using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One print texture read from a "0 PE_TEX_INFO &lt;base64 PNG&gt;" comment. Its UVs come from the
/// textured triangles that follow, so it is UV-mapped.
/// </summary>
public class LDrawTextureInfo
{
    public bool m_isForUVMapped = true;

    private Texture2D m_texture;

    private Matrix4x4 m_matrix = Matrix4x4.identity;

    public static LDrawTextureInfo Create(string line)
    {
        LDrawTextureInfo info = new LDrawTextureInfo();
        string[] split = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        info.m_texture = new Texture2D(1, 1);
        if (split.Length > 2)
        {
            info.m_texture.LoadImage(Convert.FromBase64String(split[split.Length - 1]));
        }
        return info;
    }

    /// <summary>
    /// Reads the part path of a "0 PE_TEX_PATH i j ..." comment; "-1" (the model itself) gives an
    /// empty path.
    /// </summary>
    public static int[] ParsePath(string line)
    {
        string[] split = line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        List<int> path = new List<int>();
        for (int i = 2; i < split.Length; i++)
        {
            int index = int.Parse(split[i]);
            if (index >= 0)
            {
                path.Add(index);
            }
        }
        return path.ToArray();
    }

    public void CalculateTotalTextureSize(out int width, out int height)
    {
        width = m_texture.width;
        height = m_texture.height;
    }

    public void ApplyToAtlas(Color[] pixels, int x, int y, int atlasWidth, int atlasHeight)
    {
        for (int j = 0; j < m_texture.height && y + j < atlasHeight; j++)
        {
            for (int i = 0; i < m_texture.width && x + i < atlasWidth; i++)
            {
                pixels[(y + j) * atlasWidth + x + i] = m_texture.GetPixel(i, j);
            }
        }
    }

    public void InitMatrixWithTargetPartMatrix(Matrix4x4 matrix)
    {
        m_matrix = matrix;
    }

    /// <summary>
    /// The target's UVs were read from its triangles; it only has to be kept as textured.
    /// </summary>
    public void AssignUVToMeshInfo(LDrawTextureMeshInfo meshInfo, bool isInverted, HashSet<LDrawTextureMeshInfo> textureAssignedUVMappedMeshInfoSet, bool useMainPool)
    {
        textureAssignedUVMappedMeshInfoSet.Add(meshInfo);
    }
}
