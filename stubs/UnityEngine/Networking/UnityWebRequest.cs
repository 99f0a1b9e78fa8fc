// Stand-in for the engine's UnityWebRequest: one HTTP request sent through System.Net.Http.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        static readonly HttpClient s_Client = new HttpClient();
        readonly Dictionary<string, string> m_Headers = new Dictionary<string, string>();
        readonly Uri m_Uri;
        readonly string m_Method;

        public UnityWebRequest(Uri uri, string method)
        {
            m_Uri = uri;
            m_Method = method;
        }

        public UploadHandler uploadHandler { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public long responseCode { get; private set; }
        public bool isNetworkError { get; private set; }
        public string error { get; private set; }

        public static UnityWebRequest Get(Uri uri) =>
            new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandlerBuffer() };

        public static UnityWebRequest Put(Uri uri, byte[] bodyData) =>
            new UnityWebRequest(uri, "PUT") { uploadHandler = new UploadHandlerRaw(bodyData), downloadHandler = new DownloadHandlerBuffer() };

        public static UnityWebRequest Post(Uri uri, WWWForm formData)
        {
            var request = new UnityWebRequest(uri, "POST")
                { uploadHandler = new UploadHandlerRaw(formData.data), downloadHandler = new DownloadHandlerBuffer() };
            // The header here is always form-urlencoded and formData.headers is never read; Unity
            // takes the headers from the WWWForm, which become multipart when the form holds
            // binary fields.
            request.SetRequestHeader("Content-Type", "application/x-www-form-urlencoded");
            return request;
        }

        public static string EscapeURL(string s) => s == null ? null : Uri.EscapeDataString(s).Replace("%20", "+");

        public void SetRequestHeader(string name, string value) => m_Headers[name] = value;

        /// <summary>
        /// Only a thrown exception sets error and isNetworkError; a 404 or 500 reply leaves error
        /// null, whereas Unity fills error for HTTP error codes too.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var operation = new UnityWebRequestAsyncOperation();
            Task.Run(async () =>
            {
                try
                {
                    using var message = new HttpRequestMessage(new HttpMethod(m_Method), m_Uri);
                    if (uploadHandler != null) message.Content = new ByteArrayContent(uploadHandler.data ?? Array.Empty<byte>());
                    foreach (var header in m_Headers)
                    {
                        if (string.Equals(header.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
                        {
                            message.Content ??= new ByteArrayContent(Array.Empty<byte>());
                            message.Content.Headers.Remove(header.Key);
                            message.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                        }
                        else
                            message.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                    using var response = await s_Client.SendAsync(message);
                    responseCode = (long)response.StatusCode;
                    downloadHandler?.SetData(await response.Content.ReadAsByteArrayAsync());
                }
                catch (Exception e)
                {
                    isNetworkError = true;
                    error = e.Message;
                }
                operation.Finish();
            });
            return operation;
        }

        /// <summary>
        /// Empty here; Unity's Dispose releases the request and, by default, its handlers.
        /// </summary>
        public void Dispose() { }
    }
}
