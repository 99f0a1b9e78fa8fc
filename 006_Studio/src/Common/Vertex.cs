using System.Collections.Generic;
using UnityEngine;

namespace Studio.Common
{
    /// <summary>
    /// A mesh vertex with its normal, texture coordinate and LDraw colour. refIMeshList and
    /// refVertexIndexList run in parallel: the faces or edges that use this vertex, and the slot it
    /// fills in each.
    /// </summary>
    public class Vertex
    {
        public Vector3 v;

        public Vector3 normal;

        public Vector2 textureUV;

        public int colorCode;

        public List<IMesh> refIMeshList = new List<IMesh>();

        public List<int> refVertexIndexList = new List<int>();

        public Vertex(ref Vector3 position, int colorCode)
        {
            Set(ref position, colorCode);
        }

        internal void Set(ref Vector3 position, int colorCode)
        {
            v = position;
            this.colorCode = colorCode;
            normal = Vector3.zero;
            textureUV = new Vector2(-1f, -1f);
            refIMeshList.Clear();
            refVertexIndexList.Clear();
        }

        /// <summary>
        /// Orders by x, then y, then z; coordinates closer than tolerance count as equal.
        /// </summary>
        public int compare(ref Vertex other, float tolerance)
        {
            int result = CompareCoordinate(v.x, other.v.x, tolerance);
            if (result == 0)
            {
                result = CompareCoordinate(v.y, other.v.y, tolerance);
            }
            if (result == 0)
            {
                result = CompareCoordinate(v.z, other.v.z, tolerance);
            }
            return result;
        }

        public bool isEqual(ref Vertex other, float tolerance)
        {
            return compare(ref other, tolerance) == 0;
        }

        /// <summary>
        /// -1, 0 or 1 as a is below, equal to (within tolerance) or above b.
        /// </summary>
        public static int FastCompare(float a, float b, float tolerance)
        {
            return CompareCoordinate(a, b, tolerance);
        }

        public static bool FastApproximately(float a, float b, float tolerance)
        {
            return CompareCoordinate(a, b, tolerance) == 0;
        }

        private static int CompareCoordinate(float a, float b, float tolerance)
        {
            if (System.Math.Abs(a - b) < tolerance)
            {
                return 0;
            }
            return a < b ? -1 : 1;
        }
    }
}
