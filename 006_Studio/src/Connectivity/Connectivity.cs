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
    }
}
