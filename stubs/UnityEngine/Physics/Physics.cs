// Stand-in for the engine's physics queries. The stand-in keeps no physics scene, so no collider is
// ever hit.
namespace UnityEngine
{
    public static class Physics
    {
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
        {
            return new Collider[0];
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask)
        {
            return false;
        }
    }
}
