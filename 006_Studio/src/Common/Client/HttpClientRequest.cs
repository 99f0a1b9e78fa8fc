/*
 * Wraps one HttpRequestMessage and sends it through the HttpClient it was given, returning the
 * response wrapped in an HttpClientRequestResult. Url keeps the address the caller asked for,
 * while the message is built for the resolved address. Headers and body must be set before
 * sending. An HttpRequestMessage can be sent only once, so each request object is sent a single
 * time. Timeout is in seconds and applies only when it is above zero. A connection failure is
 * rethrown as a ConnectionException, and every other exception passes through unchanged. Dispose
 * releases the message, but the response belongs to the returned result.
 */
using System;
using System.Net.Http;
using System.Threading;
using Cysharp.Threading.Tasks;

namespace Studio.Common.Client
{
    /// <summary>
    /// An IRequest sent through a shared HttpClient; Url is the address asked for, the message goes
    /// to the resolved one.
    /// </summary>
    public class HttpClientRequest : IRequest
    {
        private readonly HttpClient _httpClient;
        private readonly HttpRequestMessage _message;

        public HttpClientRequest(HttpClient httpClient, HttpMethod method, string url, string resolvedUrl)
        {
            _httpClient = httpClient;
            Url = url;
            _message = new HttpRequestMessage(method, resolvedUrl);
        }

        public string Url { get; }

        public int Timeout { get; set; }

        public void AddHeader(string name, string value)
        {
            // Headers are added without validation, so a header value in a non-standard format is
            // still sent.
            _message.Headers.TryAddWithoutValidation(name, value);
        }

        public void SetBody(HttpContent content)
        {
            _message.Content = content;
        }

        public async UniTask<IRequestResult> SendAsync(CancellationToken cancellationToken = default)
        {
            // The linked source cancels when either the caller's token or the timeout fires. For
            // example, with Timeout 30 the send is cancelled after 30 seconds even if the caller
            // never cancels.
            using var timeout = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            if (Timeout > 0)
                timeout.CancelAfter(TimeSpan.FromSeconds(Timeout));

            try
            {
                // With ResponseHeadersRead the call returns as soon as the headers arrive, and the
                // body is read later through the result.
                var response = await _httpClient.SendAsync(_message, HttpCompletionOption.ResponseHeadersRead, timeout.Token);
                return new HttpClientRequestResult(response);
            }
            catch (HttpRequestException e) when (ConnectionException.IsConnectionFailure(e))
            {
                throw new ConnectionException(e.Message, e);
            }
        }

        public IRequestResult SendSync()
        {
            // The synchronous send takes no caller token, so only the timeout can cancel it.
            // ResponseContentRead buffers the whole body before the call returns.
            using var timeout = new CancellationTokenSource();
            if (Timeout > 0)
                timeout.CancelAfter(TimeSpan.FromSeconds(Timeout));

            try
            {
                return new HttpClientRequestResult(_httpClient.Send(_message, HttpCompletionOption.ResponseContentRead, timeout.Token));
            }
            catch (HttpRequestException e) when (ConnectionException.IsConnectionFailure(e))
            {
                throw new ConnectionException(e.Message, e);
            }
        }

        public void Dispose()
        {
            _message.Dispose();
        }
    }
}
