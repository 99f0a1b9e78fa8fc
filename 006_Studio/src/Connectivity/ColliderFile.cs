using System.Collections.Generic;

namespace Studio.Connectivity
{
    /// <summary>
    /// A parsed .col file: the colliders of one part.
    /// </summary>
    public class ColliderFile : PhysicsFile
    {
        public ColliderFile(List<ICollider> colliderList)
        {
            ColliderList = colliderList;
        }

        public List<ICollider> ColliderList { get; }
    }
}
