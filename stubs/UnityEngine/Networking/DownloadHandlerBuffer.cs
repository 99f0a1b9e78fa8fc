// Stand-in for the engine's DownloadHandlerBuffer: keeps the received bytes in memory.
namespace UnityEngine.Networking
{
    public class DownloadHandlerBuffer : DownloadHandler
    {
    }
}
