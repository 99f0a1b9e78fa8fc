using System;
using System.Net.Http;
using System.Threading;
using Cysharp.Threading.Tasks;

namespace Studio.Common.Client
{
    /// <summary>
    /// One HTTP request, sent once.
    /// </summary>
    public interface IRequest : IDisposable
    {
        string Url { get; }

        /// <summary>
        /// In seconds; 0 or less waits without limit.
        /// </summary>
        int Timeout { get; set; }

        void AddHeader(string name, string value);

        void SetBody(HttpContent content);

        UniTask<IRequestResult> SendAsync(CancellationToken cancellationToken = default);

        IRequestResult SendSync();
    }
}
