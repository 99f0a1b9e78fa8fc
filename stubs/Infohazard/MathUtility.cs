// Stand-in for Infohazard.Core's MathUtility (an inspector and utility package): only ToXY.
using UnityEngine;

namespace Infohazard.Core
{
    public static class MathUtility
    {
        /// <summary>
        /// The vector's x and y.
        /// </summary>
        public static Vector2 ToXY(this Vector3 v) => new Vector2(v.x, v.y);
    }
}
