/*
 * Parses connectivity and collider physics data by wrapping the input in a reader-data object and
 * handing it to the reader registered for that physics type in PhysicsFileReaderMap. Each method
 * returns null when the reader fails or produces a file of another type.
 */
using System.IO;
using Studio.Connectivity;

namespace Studio.Application.Services.Physics
{
    public class PhysicsLoadingService : IPhysicsLoadingService
    {
        private readonly PhysicsFileReaderMap _physicsFileReaderMap;
        
        public PhysicsLoadingService(PhysicsFileReaderMap physicsFileReaderMap)
        {
            _physicsFileReaderMap = physicsFileReaderMap;
        }
        
        public ConnectivityFile ParseConnectivityFile(BinaryReader br, int readerVersion)
        {
            ConnectivityFile connectivityFile = null;
            
            BinaryReaderData data = new BinaryReaderData(readerVersion, br);

            if (_physicsFileReaderMap.GetPhysicsFileReader(PhysicsType.Connectivity).TryReadFile(data, out PhysicsFile file))
            {
                connectivityFile = file as ConnectivityFile;
            }

            return connectivityFile;
        }
        
        public ColliderFile ParseColliderFile(string[] lines)
        {
            ColliderFile colliderFile = null;

            StringReaderData data = new StringReaderData(0, lines, 0);
            
            if (_physicsFileReaderMap.GetPhysicsFileReader(PhysicsType.Collider).TryReadFile(data, out PhysicsFile file))
            {
                colliderFile = file as ColliderFile;
            }

            return colliderFile;
        }
    }
}
