/*
 * Maps each physics type to a single reader instance created with the map and shared by every
 * caller. Asking for any type other than Connectivity or Collider throws KeyNotFoundException.
 */
using System.Collections.Generic;

namespace Studio.Connectivity
{
    /// <summary>
    /// The reader for each kind of physics file.
    /// </summary>
    public class PhysicsFileReaderMap
    {
        private readonly Dictionary<PhysicsType, IPhysicsFileReader> _readers = new Dictionary<PhysicsType, IPhysicsFileReader>
        {
            { PhysicsType.Connectivity, new ConnectivityFileReader() },
            { PhysicsType.Collider, new ColliderFileReader() },
        };

        public IPhysicsFileReader GetPhysicsFileReader(PhysicsType physicsType)
        {
            return _readers[physicsType];
        }
    }
}
