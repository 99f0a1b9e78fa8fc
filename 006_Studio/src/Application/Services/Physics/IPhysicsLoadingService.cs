using System.IO;
using Studio.Connectivity;

namespace Studio.Application.Services.Physics
{
    /// <summary>
    /// Parses physics files that come inside an opened model.
    /// </summary>
    public interface IPhysicsLoadingService
    {
        ConnectivityFile ParseConnectivityFile(BinaryReader br, int readerVersion);

        ColliderFile ParseColliderFile(string[] lines);
    }
}
