using UnityEngine;

namespace Studio.Connectivity
{
    /// <summary>
    /// One piece of a part's physical data (a connection point or a collider), placed in the part's space.
    /// </summary>
    public interface IPhysics
    {
        Matrix4x4 TransformMatrix { get; set; }
    }
}
