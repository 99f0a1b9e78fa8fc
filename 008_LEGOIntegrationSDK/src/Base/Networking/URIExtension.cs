/*
 * Extension helpers for Uri: checking that a URI names a network host, testing for HTTPS,
 * splitting the query into key/value pairs, and setting one query parameter by rebuilding the URI
 * string.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LEGO.IntegrationSDK.Base.Networking
{
    internal static class URIExtension
    {
        /// <summary>
        /// Rejects URIs with an empty host, as well as UNC paths.
        /// </summary>
        internal static bool IsValidNetworkURL(this Uri uri)
        {
            if (string.IsNullOrEmpty(uri.Host))
            {
                return false;
            }

            if (uri.IsUnc)
            {
                return false;
            }

            return true;
        }

        internal static bool IsSecure(this Uri uri)
        {
            return uri.Scheme == Uri.UriSchemeHttps;
        }

        internal static IEnumerable<KeyValuePair<string, string>> GetQueryParameters(this Uri uri)
        {
            // Drops the leading '?' and keeps only pieces with exactly one '=', so ?a=1&flag&b=x=y
            // yields just (a, 1); values stay encoded as they appear in Query.
            return uri.Query.Length == 0
                ? new KeyValuePair<string, string>[] { }
                : uri.Query
                    .Remove(0, 1)
                    .Split('&')
                    .Where(x => x.Split('=').Length == 2)
                    .Select(x =>
                    {
                        string[] y = x.Split('=');
                        string key = y[0];
                        string value = y[1];
                        return new KeyValuePair<string, string>(key, value);
                    });
        }

        internal static Uri AddOrUpdateValueForQueryParameter(this Uri uri, string key, string value)
        {
            KeyValuePair<string, string> newPair = new KeyValuePair<string, string>(key, value);

            // With no query yet, the pair is simply appended after '?'.
            if (string.IsNullOrEmpty(uri.Query))
            {
                return new Uri(uri.AbsoluteUri + "?" + key + "=" + value);
            }

            IEnumerable<KeyValuePair<string, string>> queries = uri.GetQueryParameters();

            // An existing key is removed and the new pair is appended, so ?a=1&b=2 with a=3
            // becomes ?b=2&a=3. Pieces that GetQueryParameters skips are left out of the rebuilt
            // query.
            if (queries.Any(x => x.Key == key))
            {
                queries = queries.Where(x => x.Key != key).Concat(new[] { newPair });
            }
            else
            {
                queries = queries.Concat(new[] { newPair });
            }

            string query = queries.Aggregate("?", (next, curr) => next + curr.Key + "=" + curr.Value + "&");
            // Trims the trailing '&' left by Aggregate.
            query = query.Remove(query.Length - 1);

            return new Uri(uri.AbsoluteUri.Split('?').First() + query);
        }
    }
}
