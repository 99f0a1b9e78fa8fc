// Stand-in for the engine's Plane (real maths, no rendering).
using System;
using System.Globalization;

namespace UnityEngine
{
    // The points p with Dot(normal, p) + distance == 0; normal has unit length.
    [Serializable]
    public struct Plane
    {
        private Vector3 m_Normal;
        private float m_Distance;

        public Plane(Vector3 inNormal, Vector3 inPoint)
        {
            m_Normal = inNormal.normalized;
            m_Distance = -Vector3.Dot(m_Normal, inPoint);
        }

        // Distance along the ray to the plane. False when the ray is parallel to the plane
        // (enter is 0) or the plane is behind the ray's origin (enter is then negative).
        public bool Raycast(Ray ray, out float enter)
        {
            float vdot = Vector3.Dot(ray.direction, m_Normal);
            float ndot = -Vector3.Dot(ray.origin, m_Normal) - m_Distance;
            if (Mathf.Approximately(vdot, 0f))
            {
                enter = 0f;
                return false;
            }
            enter = ndot / vdot;
            return enter > 0f;
        }

        public override string ToString() => ToString(null);

        internal string ToString(string format)
        {
            IFormatProvider formatProvider = CultureInfo.InvariantCulture.NumberFormat;
            if (string.IsNullOrEmpty(format)) format = "F2";
            return string.Format("(normal:{0}, distance:{1})",
                m_Normal.ToString(format), m_Distance.ToString(format, formatProvider));
        }
    }
}
