using UnityEngine;

namespace Studio.Connectivity
{
    /// <summary>
    /// A solid that stands for part of a brick in collision tests.
    /// </summary>
    public interface ICollider : IPhysics
    {
        ColliderShape Shape { get; }

        Vector3 Size { get; }
    }
}
