using UnityEngine;

namespace Studio.Common
{
    /// <summary>
    /// Geometry helpers for mesh building.
    /// </summary>
    public static class Math
    {
        /// <summary>
        /// The unit normal of the triangle a, b, c: the cross product of b - a and c - a, normalized;
        /// zero for a degenerate triangle.
        /// </summary>
        public static Vector3 GetNormal(Vector3 a, Vector3 b, Vector3 c)
        {
            return Vector3.Cross(b - a, c - a).normalized;
        }
    }
}
