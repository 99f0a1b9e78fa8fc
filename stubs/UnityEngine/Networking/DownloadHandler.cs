// Stand-in for the engine's DownloadHandler: the bytes a request received, and as text.
namespace UnityEngine.Networking
{
    public abstract class DownloadHandler
    {
        public byte[] data { get; private set; }
        public string text => data == null ? null : System.Text.Encoding.UTF8.GetString(data);

        internal void SetData(byte[] received) => data = received;
    }
}
