/*
 * Connectivity-specific database contract; its static Instance is stored on the interface itself.
 */
using Studio.Connectivity;

namespace Script.Physics
{
    public interface IConnectivityDatabaseService : IPhysicsDatabaseService<IConnectivity, ConnectivityFile>
    {
        public static IConnectivityDatabaseService Instance { get; set; }
    }
}
