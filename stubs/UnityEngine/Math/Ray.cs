// Stand-in for the engine's Ray (real maths, no rendering).
using System;

namespace UnityEngine
{
    // A half-line from origin along a unit direction.
    [Serializable]
    public struct Ray
    {
        private Vector3 m_Origin;
        private Vector3 m_Direction;

        // The direction is normalised.
        public Ray(Vector3 origin, Vector3 direction)
        {
            m_Origin = origin;
            m_Direction = direction.normalized;
        }

        public Vector3 origin
        {
            get => m_Origin;
            set => m_Origin = value;
        }

        public Vector3 direction
        {
            get => m_Direction;
            set => m_Direction = value.normalized;
        }

        // The point the given distance along the ray.
        public Vector3 GetPoint(float distance) => m_Origin + m_Direction * distance;

        public override string ToString() => ToString(null);

        internal string ToString(string format)
        {
            if (string.IsNullOrEmpty(format)) format = "F2";
            return string.Format("Origin: {0}, Dir: {1}",
                m_Origin.ToString(format), m_Direction.ToString(format));
        }
    }
}
