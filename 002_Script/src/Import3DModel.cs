using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Turns the surface cells of a voxelised 3D model into parts.
/// </summary>
public class Import3DModel
{
    /// <summary>
    /// The transforms of the parts for one surface cell: one part at the cell's place, cells being
    /// 20 units apart in x and z and 24 in y, with y negated as LDraw's y points down.
    /// </summary>
    public static List<Matrix4x4> GetTransformFor(WorldInfo worldInfo, int x, int y, int z)
    {
        return new List<Matrix4x4> { Matrix4x4.Translate(new Vector3(x * 20, -y * 24, z * 20)) };
    }
}
