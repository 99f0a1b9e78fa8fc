/*
 * Wraps an HttpResponseMessage behind the IRequestResult interface. Status and reason come
 * straight from the response, and EnsureSuccessStatusCode throws HttpRequestException for any
 * status outside 2xx. The body can be read as a stream, as a string asynchronously, or as a string
 * synchronously, which blocks the caller until the body has been read. Dispose releases the
 * response, so the body should be read before the result is disposed.
 */
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using Cysharp.Threading.Tasks;

namespace Studio.Common.Client
{
    /// <summary>
    /// An IRequestResult over an HttpResponseMessage.
    /// </summary>
    public class HttpClientRequestResult : IRequestResult
    {
        private readonly HttpResponseMessage _response;

        public HttpClientRequestResult(HttpResponseMessage response)
        {
            _response = response;
        }

        public HttpStatusCode StatusCode => _response.StatusCode;

        public string ReasonPhrase => _response.ReasonPhrase;

        public void EnsureSuccessStatusCode()
        {
            _response.EnsureSuccessStatusCode();
        }

        public async UniTask<Stream> ReadContentAsStreamAsync(CancellationToken cancellationToken = default)
        {
            return await _response.Content.ReadAsStreamAsync(cancellationToken);
        }

        public async UniTask<string> ReadContentAsStringAsync(CancellationToken cancellationToken = default)
        {
            return await _response.Content.ReadAsStringAsync(cancellationToken);
        }

        public string ReadContentAsStringSync()
        {
            // Disposing the reader also closes the content stream.
            using var reader = new StreamReader(_response.Content.ReadAsStream());
            return reader.ReadToEnd();
        }

        public void Dispose()
        {
            _response.Dispose();
        }
    }
}
