using UnityEngine;

namespace Studio.Connectivity
{
    /// <summary>
    /// A connection point of a part. Position and DirectionVector are where the point and its axis
    /// are once placed by updateConnectivityOrientationInfo (with the parent part's transform, or
    /// with a trial transform while a part is dragged). An axle or slider runs Length back from
    /// Position along DirectionVector.
    /// </summary>
    public interface IConnectivity : IPhysics
    {
        PhysicalT ConnType { get; }

        LDrawPart ParentPart { get; set; }

        LDrawPart OriginalParentPart { get; set; }

        /// <summary>
        /// The library connection this one was copied from (itself for a library connection).
        /// </summary>
        IConnectivity OriginalConn { get; }

        float Length { get; }

        Vector3 Position { get; }

        Vector3 DirectionVector { get; }

        void updateConnectivityOrientationInfo();

        void updateConnectivityOrientationInfo(Matrix4x4 partTransform);

        bool isConnectable(IConnectivity other);

        bool isConnectableWithTransform(IConnectivity other);

        bool isConnectableWithRotation(IConnectivity other);

        ConnectivityTestResult getTransformMatrixForConnection(IConnectivity other);

        ConnectivityTestResult getTransformMatrixForConnection(Camera viewportCamera, float depthDistance, Matrix4x4 partTransform, IConnectivity other);
    }
}
