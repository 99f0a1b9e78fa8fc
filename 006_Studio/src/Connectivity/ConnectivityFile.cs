using System.Collections.Generic;

namespace Studio.Connectivity
{
    /// <summary>
    /// A parsed .conn file: the connection points of one part.
    /// </summary>
    public class ConnectivityFile : PhysicsFile
    {
        public ConnectivityFile(List<IConnectivity> connectivityList)
        {
            ConnectivityList = connectivityList;
        }

        public List<IConnectivity> ConnectivityList { get; }
    }
}
