// Stand-in for the engine's MeshCollider: the mesh it would collide with, as data.
namespace UnityEngine
{
    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
    }
}
