/*
 * Builds requests that all share one static HttpClient. Before a request is created, its URL is
 * passed through the host resolvers.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace Studio.Common.Client
{
    /// <summary>
    /// IRequestClient over System.Net.Http. A host resolver rewrites the start of a URL that
    /// begins with its original URI to its redirect URI.
    /// </summary>
    public class RequestClient : IRequestClient
    {
        /// <summary>
        /// A shared instance with no resolvers added to it in the code here.
        /// </summary>
        public static RequestClient DefaultClient { get; } = new RequestClient();

        /// <summary>
        /// The client's own timeout is infinite, so the per-request Timeout set on
        /// HttpClientRequest is the only time limit.
        /// </summary>
        private static readonly HttpClient s_httpClient = new HttpClient { Timeout = System.Threading.Timeout.InfiniteTimeSpan };

        private readonly Dictionary<string, string> _hostResolvers = new Dictionary<string, string>();

        public IRequest CreateRequest(HttpMethod method, string url)
        {
            return new HttpClientRequest(s_httpClient, method, url, ResolveUrl(url));
        }

        public void AddHostResolver(string originalUri, string redirectUri)
        {
            // Adding a resolver for an existing original URI replaces its redirect. The lock stops
            // a concurrent ResolveUrl from reading the dictionary while it changes.
            lock (_hostResolvers)
                _hostResolvers[originalUri] = redirectUri;
        }

        private string ResolveUrl(string url)
        {
            lock (_hostResolvers)
            {
                foreach (var resolver in _hostResolvers)
                {
                    // The prefix match ignores case, and the first matching entry in dictionary
                    // order wins. For example, with original "X" and redirect "Y", the URL
                    // "x/path" becomes "Y/path". If no entry matches, the URL is returned
                    // unchanged.
                    if (url.StartsWith(resolver.Key, StringComparison.OrdinalIgnoreCase))
                        return resolver.Value + url.Substring(resolver.Key.Length);
                }
            }

            return url;
        }
    }
}
