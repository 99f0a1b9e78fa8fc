/*
 * Holds the settings for one HTTP request: the method, the target URI, a body in one of three
 * forms (string, bytes or form), headers, query parameters, a caching flag, an authentication flag
 * and a required authorization level. Most fields are readonly and set once by the constructor.
 * After construction only the URI (through ChangeUrl), the headers (internal setter), the abort
 * callback and the aborted flag can change. FullUri builds the address including the query string.
 * Abort records the abort and calls whatever callback a sender has attached through AbortInt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace LEGO.IntegrationSDK.Base.Networking
{

    /// <summary>
    /// This class stores all data in an instance ideally the instance will be immutable and can then be used in multiple requests
    /// This is an improvement over the prior request data object that have all of its data wiped during the fetch.
    /// </summary>
    public class HTTPRequestConfig
    {
        /// <summary>
        /// Signature of the callback a sender stores in AbortInt, so that Abort can stop the
        /// request that sender is running.
        /// </summary>
        internal delegate void AbortDel();


        private readonly bool _authenticate;
        private readonly bool _cache;
        private readonly string _data;
        private readonly byte[] _rawData;
        private readonly WWWForm _form;
        private readonly string _method;
        private readonly Dictionary<string, string> _params;
        private readonly int _requiredAuthorizationLevel;

        private Uri _uri;

        public HTTPRequestConfig( string method , Uri uri, string data = null, WWWForm form = null, byte[] rawData = null, Dictionary<string, string> headers = null, Dictionary<string, string> @params = null, bool cache = true,
            bool authenticate = false, int requiredAuthorizationLevel = 0 )
        {
            _method = method;
            _uri = uri;

            _authenticate = authenticate;
            Headers = headers;
            _params = @params;
            _cache = cache;
            _data = data;
            _rawData = rawData;
            _form = form;
            _requiredAuthorizationLevel = requiredAuthorizationLevel;
            HasBeenAborted = false;
        }

        public string Method
        {
            get { return _method; }
        }

        public Uri Uri
        {
            get { return _uri; }
        }

        public Dictionary<string, string> Headers { get; internal set; }

        public Dictionary<string, string> Params
        {
            get { return _params; }
        }

        public bool Cache
        {
            get { return _cache; }
        }

        public string Data
        {
            get { return _data; }
        }

        public byte[] RawData
        {
            get { return _rawData; }
        }

        public WWWForm Form
        {
            get { return _form; }
        }

        public Uri FullUri
        {
            get
            {
                // Example: params {a:"1", b:"2"} aggregate from the seed "?" into "?&a=1&b=2", and
                // the result selector then removes the character at index 1 to give "?a=1&b=2".
                // Null or empty params return the stored URI unchanged.
                if (_params != null && _params.Count > 0)
                {
                    var pms = _params.Aggregate("?", (curr, next) =>
                    {
                        return curr + "&" + next.Key + "=" + next.Value;
                    } , (x) =>
                    {
                        return x.Remove(1, 1);
                    } );


                    return new Uri(_uri.AbsoluteUri + pms);
                }

                return _uri;
            }
        }

        /// <summary>
        /// Stays null until a sender attaches a callback. In that case Abort only sets
        /// HasBeenAborted.
        /// </summary>
        internal AbortDel AbortInt { get; set; }

        public bool HasBeenAborted { get; private set; }

        public bool Authenticate
        {
            get { return _authenticate; }
        }

        public int RequiredAuthorizationLevel
        {
            get { return _requiredAuthorizationLevel; }
        }

        /// <summary>
        /// The flag is set before the callback runs, so it is already true while the callback runs.
        /// Calling Abort before any callback is attached still records the abort.
        /// </summary>
        public void Abort()
        {
            HasBeenAborted = true;
            if (AbortInt != null)
            {
                AbortInt();
            }
        }

        /// <summary>
        /// Replaces only the base URI. The stored params are still appended to it by FullUri.
        /// </summary>
        public void ChangeUrl(Uri uri)
        {
            _uri = uri;
        }


    }
}
