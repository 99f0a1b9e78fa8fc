using UnityEngine;

namespace Studio.Connectivity
{
    /// <summary>
    /// A connection point read from a connectivity file. Its axis is the local Y axis of its
    /// placement. A stud joins a hole facing the same way (the stud of a part under the hole of the
    /// part above); axles, balls and hinges join their own kind, facing either way.
    /// </summary>
    public class Connectivity : IConnectivity
    {
        private const float k_PositionTolerance = 0.5f;
        private const float k_ParallelCos = 0.98f;

        private IConnectivity originalConn;

        public Connectivity(PhysicalT connType, Matrix4x4 transformMatrix)
        {
            ConnType = connType;
            TransformMatrix = transformMatrix;
            WorldTransformMatrix = transformMatrix;
        }

        public PhysicalT ConnType { get; }

        public Matrix4x4 TransformMatrix { get; set; }

        public virtual LDrawPart ParentPart { get; set; }

        public virtual LDrawPart OriginalParentPart { get; set; }

        public IConnectivity OriginalConn => originalConn ?? this;

        public float Length { get; set; }

        /// <summary>
        /// The placement in world space: the parent part's transform applied to TransformMatrix.
        /// </summary>
        public Matrix4x4 WorldTransformMatrix { get; private set; }

        public Vector3 Position => WorldTransformMatrix.GetColumn(3);

        public Vector3 DirectionVector => ((Vector3)WorldTransformMatrix.GetColumn(1)).normalized;

        /// <summary>
        /// The placement in the part's space.
        /// </summary>
        protected virtual Matrix4x4 LocalMatrix => TransformMatrix;

        /// <summary>
        /// A copy of the same kind, to be placed on another part.
        /// </summary>
        public static IConnectivity copy(IConnectivity original)
        {
            Connectivity copied = ((Connectivity)original).Copy();
            copied.originalConn = original.OriginalConn;
            copied.Length = original.Length;
            return copied;
        }

        public void updateConnectivityOrientationInfo()
        {
            updateConnectivityOrientationInfo(ParentPart != null ? ParentPart.TransformMatrix : Matrix4x4.identity);
        }

        public void updateConnectivityOrientationInfo(Matrix4x4 partTransform)
        {
            WorldTransformMatrix = partTransform * LocalMatrix;
        }

        public bool isConnectable(IConnectivity other)
        {
            if (other == null)
            {
                return false;
            }
            switch (ConnType)
            {
                case PhysicalT.Stud:
                    return other.ConnType == PhysicalT.Hole;
                case PhysicalT.Hole:
                    return other.ConnType == PhysicalT.Stud;
                default:
                    return other.ConnType == ConnType;
            }
        }

        /// <summary>
        /// Kinds that fit and parts that differ: a turn of the dragged part may line them up.
        /// </summary>
        public bool isConnectableWithRotation(IConnectivity other)
        {
            return isConnectable(other) && (ParentPart == null || other.ParentPart != ParentPart);
        }

        /// <summary>
        /// Connected as placed now: kinds fit, axes parallel, and one point lies on the other
        /// (within half an LDraw unit; along an axle's or slider's length).
        /// </summary>
        public bool isConnectableWithTransform(IConnectivity other)
        {
            if (!isConnectableWithRotation(other))
            {
                return false;
            }
            float cos = Vector3.Dot(DirectionVector, other.DirectionVector);
            bool sameWayOnly = ConnType == PhysicalT.Stud || ConnType == PhysicalT.Hole;
            if ((sameWayOnly ? cos : Mathf.Abs(cos)) < k_ParallelCos)
            {
                return false;
            }
            return IsOn(this, other.Position) || IsOn(other, Position);
        }

        /// <summary>
        /// The transform for this connection's part that puts it onto other.
        /// </summary>
        public ConnectivityTestResult getTransformMatrixForConnection(IConnectivity other)
        {
            Matrix4x4 partTransform = ParentPart != null ? ParentPart.TransformMatrix : Matrix4x4.identity;
            updateConnectivityOrientationInfo(partTransform);
            return new ConnectivityTestResult(DeltaTo(other) * partTransform, true);
        }

        /// <summary>
        /// The move (in world space) that takes this connection, placed with partTransform, onto other.
        /// </summary>
        public ConnectivityTestResult getTransformMatrixForConnection(Camera viewportCamera, float depthDistance, Matrix4x4 partTransform, IConnectivity other)
        {
            updateConnectivityOrientationInfo(partTransform);
            return new ConnectivityTestResult(DeltaTo(other), true);
        }

        protected virtual Connectivity Copy()
        {
            return new Connectivity(ConnType, TransformMatrix) { ParentPart = ParentPart, OriginalParentPart = OriginalParentPart };
        }

        /// <summary>
        /// Turns this axis onto the other's (for axles, balls and hinges onto whichever way is nearer)
        /// about this point, then moves this point onto the other's.
        /// </summary>
        private Matrix4x4 DeltaTo(IConnectivity other)
        {
            Vector3 from = DirectionVector;
            Vector3 to = other.DirectionVector;
            if (ConnType != PhysicalT.Stud && ConnType != PhysicalT.Hole && Vector3.Dot(from, to) < 0)
            {
                to = -to;
            }
            Quaternion rotation = Turn(from, to);
            return Matrix4x4.TRS(other.Position, Quaternion.identity, Vector3.one)
                * Matrix4x4.TRS(Vector3.zero, rotation, Vector3.one)
                * Matrix4x4.TRS(-Position, Quaternion.identity, Vector3.one);
        }

        private static Quaternion Turn(Vector3 from, Vector3 to)
        {
            Vector3 axis = Vector3.Cross(from, to);
            float angle = Mathf.Rad2Deg * (float)System.Math.Acos(System.Math.Clamp(Vector3.Dot(from, to), -1f, 1f));
            if (axis.sqrMagnitude < 1E-8f)
            {
                if (angle < 90f)
                {
                    return Quaternion.identity;
                }
                axis = Vector3.Cross(from, Mathf.Abs(from.x) < 0.9f ? Vector3.right : Vector3.up);
            }
            return Quaternion.AngleAxis(angle, axis.normalized);
        }

        private static bool IsOn(IConnectivity conn, Vector3 point)
        {
            Vector3 offset = point - conn.Position;
            float along = Vector3.Dot(offset, -conn.DirectionVector);
            float across = (offset + conn.DirectionVector * along).magnitude;
            return across < k_PositionTolerance && along > -k_PositionTolerance && along < conn.Length + k_PositionTolerance;
        }
    }
}
