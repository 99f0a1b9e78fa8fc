using System;
using System.Net.Http;

namespace Studio.Common.Client
{
    /// <summary>
    /// A backend call that could not reach the server (no connection, or the host name did not
    /// resolve); callers that catch HttpRequestException still see it.
    /// </summary>
    public class ConnectionException : HttpRequestException
    {
        public ConnectionException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Whether a send failed because the server was not reached.
        /// </summary>
        public static bool IsConnectionFailure(HttpRequestException exception)
        {
            return exception.HttpRequestError == HttpRequestError.ConnectionError ||
                   exception.HttpRequestError == HttpRequestError.NameResolutionError;
        }
    }
}
