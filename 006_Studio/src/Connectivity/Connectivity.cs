using UnityEngine;

namespace Studio.Connectivity
{
    /// <summary>
    /// A connection point read from a connectivity file.
    /// </summary>
    public class Connectivity : IConnectivity
    {
        public Connectivity(PhysicalT connType, Matrix4x4 transformMatrix)
        {
            ConnType = connType;
            TransformMatrix = transformMatrix;
        }

        public PhysicalT ConnType { get; }

        public Matrix4x4 TransformMatrix { get; set; }

        public LDrawPart ParentPart { get; set; }

        public LDrawPart OriginalParentPart { get; set; }

        /// <summary>
        /// The placement in world space: the parent part's transform applied to TransformMatrix.
        /// </summary>
        public Matrix4x4 WorldTransformMatrix { get; private set; }

        /// <summary>
        /// A copy of the same kind, to be placed on another part.
        /// </summary>
        public static IConnectivity copy(IConnectivity original)
        {
            return ((Connectivity)original).Copy();
        }

        public void updateConnectivityOrientationInfo()
        {
            WorldTransformMatrix = ParentPart != null ? ParentPart.TransformMatrix * TransformMatrix : TransformMatrix;
        }

        protected virtual Connectivity Copy()
        {
            return new Connectivity(ConnType, TransformMatrix) { ParentPart = ParentPart, OriginalParentPart = OriginalParentPart };
        }
    }
}
