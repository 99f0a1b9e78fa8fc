using System;
using System.IO;
using System.Net;
using System.Threading;
using Cysharp.Threading.Tasks;

namespace Studio.Common.Client
{
    /// <summary>
    /// The response to an IRequest.
    /// </summary>
    public interface IRequestResult : IDisposable
    {
        HttpStatusCode StatusCode { get; }

        string ReasonPhrase { get; }

        /// <summary>
        /// Throws HttpRequestException unless the status is 2xx.
        /// </summary>
        void EnsureSuccessStatusCode();

        UniTask<Stream> ReadContentAsStreamAsync(CancellationToken cancellationToken = default);

        UniTask<string> ReadContentAsStringAsync(CancellationToken cancellationToken = default);

        string ReadContentAsStringSync();
    }
}
