/*
 * Collider-specific database contract; its static Instance is stored on the interface itself.
 */
using Studio.Connectivity;

namespace Script.Physics
{
    public interface IColliderDatabaseService : IPhysicsDatabaseService<ICollider, ColliderFile>
    {
        public static IColliderDatabaseService Instance { get; set; }
    }
}
