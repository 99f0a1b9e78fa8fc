using System;
using System.Net.Http;
using System.Net.Http.Headers;

namespace PriviNex.Studio.PriviNexAPI
{
    /// <summary>
    /// A GET request for a file: its address and headers. SendRequestForFileAsync sends it.
    /// </summary>
    public class FileRequest : IDisposable
    {
        public FileRequest(string url)
        {
            Message = new HttpRequestMessage(HttpMethod.Get, url);
        }

        public HttpRequestHeaders Headers => Message.Headers;

        internal HttpRequestMessage Message { get; }

        public void Dispose()
        {
            Message.Dispose();
        }
    }
}
