/*
 * A collider whose shape and size are fixed at construction. Its transform matrix stays settable,
 * so it can be replaced after the collider is read.
 */
using UnityEngine;

namespace Studio.Connectivity
{
    /// <summary>
    /// A collider read from a collider file.
    /// </summary>
    public class PhysicsCollider : ICollider
    {
        public PhysicsCollider(ColliderShape shape, Matrix4x4 transformMatrix, Vector3 size)
        {
            Shape = shape;
            TransformMatrix = transformMatrix;
            Size = size;
        }

        public ColliderShape Shape { get; }

        public Vector3 Size { get; }

        public Matrix4x4 TransformMatrix { get; set; }
    }
}
