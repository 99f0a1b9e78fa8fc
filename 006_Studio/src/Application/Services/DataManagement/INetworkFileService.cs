using Script.Patcher;

namespace Studio.Application.Services.DataManagement
{
    /// <summary>
    /// Reads text and downloads files from the update server or any URL.
    /// </summary>
    public interface INetworkFileService : INetworkRepository
    {
        string GetStringFromURL(string urlAddr, int timeoutInSeconds = 5);
    }
}
