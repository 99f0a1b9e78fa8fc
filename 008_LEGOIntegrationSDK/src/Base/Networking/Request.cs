/*
 * Sends one HTTP request built from a URI, optional query parameters, headers and a payload (a
 * text body, a form or raw bytes), and returns an HttpResponse holding the status, text or bytes,
 * or an exception. SendRequest branches on the player platform: WebGL builds a UnityWebRequest,
 * and every other platform builds an HttpWebRequest. Both paths first merge query parameters into
 * _uri with AddQueryParams and copy the headers on with AddHeaders, which falls back to a JSON
 * content type when none is given. The HttpWebRequest path also repeats the request against the
 * final address when the response came from a different URI, and turns error responses that carry
 * a body into ordinary results.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using LEGO.IntegrationSDK.Utils;
using UnityEngine;
using UnityEngine.Networking;

namespace LEGO.IntegrationSDK.Base.Networking
{
    /// <summary>
    /// The class is a wrapper to HttpWebRequest.
    /// This class exposes a member function to send the URL request using HttpWebRequest.
    /// </summary>
    public class Request : IRequest
    {
        /// <summary>
        /// Target address; AddQueryParams replaces it with the parameters appended and, on the
        /// HttpWebRequest path, it is replaced by the final address after a redirect.
        /// </summary>
        private Uri _uri;
        /// <summary>
        /// Headers copied onto the outgoing request; the caller's dictionary is kept by reference,
        /// so AddAuthorizationHeader writes into that same instance.
        /// </summary>
        private Dictionary<string, string> _headers;
        /// <summary>
        /// Query parameters merged into _uri; AddQueryParams also adds to this dictionary any
        /// parameter already in the URI whose key it lacks.
        /// </summary>
        private Dictionary<string, string> _queryParams;
        private string _body;
        private readonly UnityEngine.WWWForm _form;
        private byte[] _rawdata;
        /// <summary>
        /// Kept in a field so Abort can reach the request while SendRequest is awaiting its
        /// response.
        /// </summary>
        private HttpWebRequest _request;
        /// <summary>
        /// Set only on the WebGL path; AddHeaders writes headers to it whenever it is not null.
        /// </summary>
        private UnityWebRequest _unityrequest;

        /// <summary>
        /// Constructor to a Http or Https request.
        /// </summary>
        /// <param name="uri">
        /// The URI to place the request to.
        /// </param>
        /// <param name="headers">
        /// Optional headers to pass as a Dictionary of key value pairs.
        /// </param>
        /// <param name="querryParams">
        /// Optional query parameters to pass as a Dictionary of key value pairs.
        /// </param>
        /// <param name="authenthicate">
        /// If the requests needs to be authenticated via stored credentials like tokens.
        /// </param>
        public Request(Uri uri, byte[] rawdata = null, string body = null, UnityEngine.WWWForm form = null, Dictionary<string, string> headers = null, Dictionary<string, string> querryParams = null, bool authenthicate = false)
        {
            _uri = uri;
            _body = body;
            _headers = headers;
            _queryParams = querryParams;
            _form = form;
            _rawdata = rawdata;
        }

        /// <summary>
        /// Adds the pair, or overwrites the value when the key exists, creating the header
        /// dictionary if none was given; it must run before SendRequest for the header to be sent.
        /// </summary>
        public void AddAuthorizationHeader(KeyValuePair<string, string> kvp)
        {
            _headers ??= new Dictionary<string, string>();
            if (_headers.ContainsKey(kvp.Key))
            {
                _headers[kvp.Key] = kvp.Value;
                return;
            }

            _headers.Add(kvp.Key, kvp.Value);
        }

        private void LogHttpRequest(Uri uri, string method)
        {
        }

        /// <summary>
        /// A member function to send the http/https request. 
        /// </summary>
        /// <returns></returns>
        public async Task<HttpResponse> SendRequest(Uri uri, string method, bool binaryresponse = false)
        {
            if (UnityEngine.Application.platform == RuntimePlatform.WebGLPlayer)
            {
                var webGLResult = new HttpResponse();
                AddQueryParams();
                LogHttpRequest(_uri, method);

                // GET, PUT and POST are built here; any other method, or a PUT or POST with
                // neither body nor form, gets a plain request with no upload below.
                _unityrequest = null;
                if (method == "GET")
                {
                    _unityrequest = UnityWebRequest.Get(_uri);
                }
                else if (method == "PUT")
                {
                    if (!string.IsNullOrEmpty(_body))
                    {
                        _unityrequest = new UnityWebRequest(_uri, "PUT");
                        // PUT and POST with a body send it as UTF-8 bytes with a buffer download
                        // handler, so the response text can be read after the send.
                        byte[] bodyRaw = new UTF8Encoding().GetBytes(_body);
                        _unityrequest.uploadHandler = new UploadHandlerRaw(bodyRaw);
                        _unityrequest.downloadHandler = new DownloadHandlerBuffer();
                    }
                    else if (_form != null)
                    {
                        _unityrequest = UnityWebRequest.Put(_uri, _form.data);
                    }
                }
                else if (method == "POST")
                {
                    if (!string.IsNullOrEmpty(_body))
                    {
                        _unityrequest = new UnityWebRequest(_uri, "POST");
                        byte[] bodyRaw2 = new UTF8Encoding().GetBytes(_body);
                        _unityrequest.uploadHandler = new UploadHandlerRaw(bodyRaw2);
                        _unityrequest.downloadHandler = new DownloadHandlerBuffer();
                    }
                    else if (_form != null)
                    {
                        _unityrequest = UnityWebRequest.Post(_uri, _form);
                    }
                }

                if (_unityrequest == null)
                {
                    _unityrequest = new UnityWebRequest(_uri, method);
                    _unityrequest.downloadHandler = new DownloadHandlerBuffer();
                }

                // Headers are added only after the request object exists; passing null makes
                // AddHeaders touch just the UnityWebRequest, and with no Content-Type header it
                // sets application/json.
                AddHeaders(null);

                await _unityrequest.SendWebRequest();

                webGLResult.StatusCode = (int) _unityrequest.responseCode;
                // Only transport failures become an exception; an HTTP error status still reaches
                // the else branch, so its body is returned along with the status code.
                if (_unityrequest.isNetworkError)
                {
                    webGLResult.Exception = new CoreNetworkException(_unityrequest.error);
                }
                else
                {
                    if (binaryresponse)
                    {
                        webGLResult.RawData = _unityrequest.downloadHandler.data;
                    }
                    else
                    {
                        webGLResult.Data = _unityrequest.downloadHandler.text;
                    }
                }

                return webGLResult;
            }

            var result = new HttpResponse();
            AddQueryParams();
            _request = WebRequest.CreateHttp(_uri);
            // Allows up to 20 concurrent connections to this endpoint's service point.
            _request.ServicePoint.ConnectionLimit = 20;
            _request.Method = method;
            // With chunking off, HttpWebRequest needs ContentLength set before GetRequestStream is
            // called, which is why each branch below sets it before writing.
            _request.SendChunked = false;
            // Headers go on before any body is written, because HttpWebRequest rejects header
            // changes once writing to the request stream has started.
            AddHeaders(_request);
            LogHttpRequest(_uri, method);

            // Write body out if it exists
            if (!string.IsNullOrEmpty(_body))
            {
                var bodyRaw = new UTF8Encoding().GetBytes(_body);
                _request.ContentLength = bodyRaw.Length;
                try
                {
                    _request.GetRequestStream().Write(bodyRaw, 0, bodyRaw.Length);
                }
                catch (WebException e)
                {
                    result.Exception = e;
                    LEGODebugLogger.LegoDebug(LogCategory.Error, e.Message);
                    return result;
                }
            }
            else if (_rawdata != null)
            {
                // Raw bytes are not written here; this content type marks the request so the block
                // further down writes _rawdata and returns only the status code. It also replaces
                // any Content-Type that AddHeaders set.
                _request.ContentType = "application/octet-stream";

            }
            else
            {
                _request.ContentLength = 0;
            }

            // Form bytes are sent as given, with ContentLength taken from the encoded form data.
            if (_form != null)
            {
                _request.ContentLength = _form.data.Length;
                try
                {
                    _request.GetRequestStream().Write(_form.data, 0, _form.data.Length);
                }
                catch (WebException e)
                {
                    result.Exception = e;
                    LEGODebugLogger.LegoDebug(LogCategory.Error, e.Message);
                    return result;
                }
            }

            try
            {
                // Raw-data uploads end here: no response body is read, only the status code, and a
                // WebException is stored on the result rather than reaching the outer handler.
                if (_request.ContentType != null && _request.ContentType.Equals("application/octet-stream"))
                {
                    try
                    {
                        using (var stream = _request.GetRequestStream())
                        {
                            stream.Write(_rawdata, 0, _rawdata.Length);
                        }

                        if (await _request.GetResponseAsync() is HttpWebResponse rawResponse)
                        {
                            result.StatusCode = (int) rawResponse.StatusCode;
                        }
                    }
                    catch (WebException e)
                    {
                        result.Exception = e;
                        LEGODebugLogger.LegoDebug(LogCategory.Error, e.Message);
                    }

                    return result;
                }

                // HttpWebRequest throws WebException for error statuses, so this block only sees
                // successful responses; error bodies are handled in the catch below.
                using (HttpWebResponse resp = (HttpWebResponse) await _request.GetResponseAsync())
                {
                    // Address holds the URI that actually answered, so a difference means a
                    // redirect was followed. The request is then rebuilt against that address with
                    // the same method, headers and text body, and the first response is closed
                    // before the second is awaited.
                    if (_request.Address != _request.RequestUri)
                    {
                        _uri = _request.Address;
                        // AddQueryParams now sees the parameters already on the new address; keys
                        // the dictionary already holds keep their values, so ?a=1 with {a:9} stays
                        // a=9.
                        AddQueryParams();
                        var _request2 = WebRequest.CreateHttp(_request.Address);
                        _request2.Method = method;
                        _request2.SendChunked = false;
                        AddHeaders(_request2);

                        if (!string.IsNullOrEmpty(_body))
                        {
                            var bodyRaw = new UTF8Encoding().GetBytes(_body);
                            _request2.ContentLength = bodyRaw.Length;
                            _request2.GetRequestStream().Write(bodyRaw, 0, bodyRaw.Length);
                        }
                        else
                        {
                            _request2.ContentLength = 0;
                        }

                        resp.Close();

                        LogHttpRequest(_request.Address, method);
                        using (HttpWebResponse resp2 = (HttpWebResponse) await _request2.GetResponseAsync())
                        {
                            if (binaryresponse)
                            {
                                result.RawData = ReadFully(resp2.GetResponseStream());
                            }
                            else
                            {
                                result.Data = new StreamReader(resp2.GetResponseStream()).ReadToEnd();
                            }

                            result.StatusCode = (int) resp2.StatusCode;
                            resp2.GetResponseStream().Close();
                            resp2.Close();
                        }
                    }
                    else
                    {
                        if (binaryresponse)
                        {
                            // Bytes are read only for status 200; another success code such as 204
                            // leaves RawData null while StatusCode is still set.
                            if ((int) resp.StatusCode == 200)
                            {
                                result.RawData = ReadFully(resp.GetResponseStream());
                            }
                        }
                        else
                        {
                            result.Data = new StreamReader(resp.GetResponseStream()).ReadToEnd();
                        }

                        result.StatusCode = (int) resp.StatusCode;
                        resp.GetResponseStream().Close();
                        resp.Close();
                    }
                }
            }
            catch (WebException wex)
            {
                // wex.Response is null when no HTTP response arrived, such as after a failed
                // connection or DNS lookup; the method then returns null instead of a result
                // object.
                using (WebResponse response = wex.Response)
                {
                    if (response == null)
                    {
                        LEGODebugLogger.LegoDebug(LogCategory.Warning, "WebResponse is NULL");
                        return null;
                    }

                    var httpResponse = (HttpWebResponse) response;

                    LEGODebugLogger.LegoDebug(LogCategory.Info, $"Error code = {httpResponse.StatusCode} Description: {httpResponse.StatusDescription}");

                    using (Stream data = response.GetResponseStream())
                    using (var reader = new StreamReader(data))
                    {
                        // Error responses such as a 404 come back as normal results, with the
                        // server's body in Data and the status in StatusCode.
                        var text = reader.ReadToEnd();
                        result.Data = text;
                        result.StatusCode = (int) httpResponse.StatusCode;
                    }
                }
            }

            return result;
        }

        public void Abort()
        {
            // Cancels only the HttpWebRequest; it does nothing before SendRequest has created one
            // and does not reach the WebGL UnityWebRequest.
            _request?.Abort();
        }

        /// <summary>
        /// Copies the stream into a byte array 16 KB at a time until Read returns 0, so the length
        /// does not need to be known in advance.
        /// </summary>
        private byte[] ReadFully(Stream input)
        {
            byte[] buffer = new byte[16 * 1024];
            using (MemoryStream ms = new MemoryStream())
            {
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }

                return ms.ToArray();
            }
        }

        /// <summary>
        /// Copies _headers onto request when one is given, and onto _unityrequest when that exists.
        /// Content-Type, User-Agent and Accept go through the matching properties, because
        /// HttpWebRequest does not accept them through Headers.Add. Keys are compared upper-cased,
        /// so content-type also matches. Empty keys are skipped with a warning, but only on the
        /// HttpWebRequest path.
        /// </summary>
        private void AddHeaders(HttpWebRequest request)
        {
            bool bContentTypeChanged = false;
            if (_headers != null)
            {
                foreach (var item in _headers)
                {
                    if (request != null)
                    {
                        if (item.Key.ToUpper() == "CONTENT-TYPE")
                        {
                            bContentTypeChanged = true;
                            request.ContentType = item.Value;
                        }
                        else if (item.Key.ToUpper() == "USER-AGENT")
                        {
                            request.UserAgent = item.Value;
                        }
                        else if (item.Key.ToUpper() == "ACCEPT")
                        {
                            request.Accept = item.Value;
                        }
                        else
                        {
                            if (string.IsNullOrEmpty(item.Key))
                            {
                                LEGODebugLogger.LegoDebug(LogCategory.Warning, $"For HTTP Request {request.Address} cannot set empty name key for header.");
                            }
                            else
                            {
                                request.Headers.Add(item.Key, item.Value);
                            }
                        }
                    }

                    if (_unityrequest != null)
                    {
                        _unityrequest.SetRequestHeader(item.Key, item.Value);
                        if (item.Key.ToUpper() == "CONTENT-TYPE")
                        {
                            bContentTypeChanged = true;
                        }
                    }
                }
            }

            // Without a caller-supplied Content-Type, both request kinds default to
            // application/json.
            if (!bContentTypeChanged)
            {
                if(request!=null)
                request.ContentType = "application/json";
                if (_unityrequest != null)
                {
                    _unityrequest.SetRequestHeader("Content-Type", "application/json");
                }
            }
        }

        private void AddQueryParams()
        {
            if (_queryParams == null)
            {
                return;
            }

            // Rebuild URI with query params
            var uri = "";
            if (_uri.AbsoluteUri.Contains("?"))
            {
                // Query param exists in URL already, add the other query params to it
                var segments = _uri.AbsoluteUri.Split('?');
                uri = segments[0];

                foreach (var arg in segments[1].Split('&'))
                {
                    // Each existing piece is split on '=' and the value is taken from index 1, so
                    // every piece in the URI's query is expected to contain '='.
                    var kv = arg.Split('=');
                    if (!_queryParams.ContainsKey(kv[0]))
                    {
                        _queryParams.Add(kv[0], kv[1]);
                    }
                }
            }
            else
            {
                uri = _uri.AbsoluteUri; // Use what we have already
            }

            // Concat the query parameters to the url
            var firstArg = true;

            foreach (var kv in _queryParams)
            {
                // The first pair is preceded by '?' and each later one by '&'.
                if (firstArg)
                {
                    uri += "?";
                    firstArg = false;
                }
                else
                {
                    uri += "&";
                }

                uri += (kv.Key + "=" + kv.Value);
            }

            _uri = new Uri(uri);
        }
    }
}
