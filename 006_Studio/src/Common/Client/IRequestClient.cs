using System.Net.Http;

namespace Studio.Common.Client
{
    /// <summary>
    /// Creates HTTP requests; URLs that start with a registered original URI are sent to its redirect.
    /// </summary>
    public interface IRequestClient
    {
        IRequest CreateRequest(HttpMethod method, string url);

        void AddHostResolver(string originalUri, string redirectUri);
    }
}
