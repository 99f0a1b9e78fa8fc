using System.Runtime.InteropServices;
using Unity.Mathematics;
using UnityEngine;

namespace Script.Jobs
{
    /// <summary>
    /// One vertex for the smooth mesh path: position, normal and LDraw colour, laid out so the fields can
    /// be copied out by byte offset.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct VertexData
    {
        public float3 position;

        public float3 normal;

        public int colorCode;

        public static readonly int OffsetOfPosition = (int)Marshal.OffsetOf<VertexData>(nameof(position));

        public static readonly int OffsetOfNormal = (int)Marshal.OffsetOf<VertexData>(nameof(normal));

        public static readonly int OffsetOfColorCode = (int)Marshal.OffsetOf<VertexData>(nameof(colorCode));

        /// <summary>
        /// Gives the three corners of a triangle its face normal (cross product of the edges a-b and a-c,
        /// normalized).
        /// </summary>
        public static void CalculateNormal(ref VertexData a, ref VertexData b, ref VertexData c)
        {
            Vector3 pa = a.position;
            Vector3 normal = Vector3.Cross((Vector3)b.position - pa, (Vector3)c.position - pa).normalized;
            a.normal = normal;
            b.normal = normal;
            c.normal = normal;
        }
    }
}
