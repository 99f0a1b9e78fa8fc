using UnityEngine;

namespace Script.FlexiblePartManipulator
{
    /// <summary>
    /// Places a flexible part's links along the line through its masses.
    /// </summary>
    public abstract class FlexiblePartManipulatorMesherBase
    {
        public abstract void BuildMesh();

        /// <summary>
        /// The rotation of a link running from the point at prevCoeff to the point at thisCoeff along
        /// the masses (0 is the head mass, 1 the tail mass): its z axis points along the link.
        /// start is the first point and center the second, where the link is placed.
        /// </summary>
        protected Quaternion GetLinkQuat(float thisCoeff, float prevCoeff, out Vector3 start, out Vector3 center, FlexiblePartManipulatorBase manipulator)
        {
            start = PointAt(prevCoeff, manipulator.MassesPos);
            center = PointAt(thisCoeff, manipulator.MassesPos);
            return Quaternion.LookRotation(center - start, Vector3.up);
        }

        /// <summary>
        /// MassesPos holds the masses with a copy of the end mass at each end, so the masses are
        /// entries 1 to Length - 2.
        /// </summary>
        private static Vector3 PointAt(float coeff, Vector3[] massesPos)
        {
            int segmentCount = massesPos.Length - 3;
            float u = System.Math.Clamp(coeff, 0f, 1f) * segmentCount;
            int index = Mathf.Min((int)u, segmentCount - 1);
            return massesPos[index + 1] + (massesPos[index + 2] - massesPos[index + 1]) * (u - index);
        }
    }
}
