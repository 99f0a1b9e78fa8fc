/*
 * Asynchronous HTTP client contract. Each verb takes the target Uri, optional query parameters and
 * headers, whether to attach authentication, a minimum authorization level as an int, and a
 * timeout in seconds. Most calls resolve to an HttpResponse.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace LEGO.IntegrationSDK.Base.Networking
{
    public interface IHttpService
    {
        void Initialize();

        /// <summary>
        /// ConfigurationManager calls this with headers and its timeout, then reads StatusCode,
        /// Data and Exception from the result.
        /// </summary>
        Task<HttpResponse> Get(Uri uri, Dictionary<string, string> @params = default, Dictionary<string, string> headers = null, bool authenticate = false, int requiredAuthorizationLevel = 0, float timeoutInSeconds = -1);

        Task<HttpResponse> Post(Uri uri, string data, WWWForm form = null, Dictionary<string, string> @params = null, Dictionary<string, string> headers = null, bool authenticate = false, int requiredAuthorizationLevel = 0, float timeoutInSeconds = -1);

        Task<HttpResponse> Delete(Uri uri, Dictionary<string, string> @params = default, Dictionary<string, string> headers = null, bool authenticate = false, int requiredAuthorizationLevel = 0, float timeoutInSeconds = -1);

        /// <summary>
        /// The two Put overloads take either a string body or raw bytes with an optional form. A
        /// bare null as the second argument is ambiguous between them, so pass a typed value.
        /// </summary>
        Task<HttpResponse> Put(Uri uri, string data, Dictionary<string, string> @params = null, Dictionary<string, string> headers = null, bool authenticate = false, int requiredAuthorizationLevel = 0, float timeoutInSeconds = -1);

        Task<HttpResponse> Put(Uri uri, byte[] rawData = null, WWWForm form = null, Dictionary<string, string> @params = null, Dictionary<string, string> headers = null, bool authenticate = false, int requiredAuthorizationLevel = 0, float timeoutInSeconds = -1);

        Task<HttpResponse> Head(Uri uri, Dictionary<string, string> @params = default, Dictionary<string, string> headers = null, bool authenticate = false, int requiredAuthorizationLevel = 0, float timeoutInSeconds = -1);

        /// <summary>
        /// GetTexture and GetBytes return a Unity texture or raw bytes directly instead of an
        /// HttpResponse.
        /// </summary>
        Task<Texture2D> GetTexture(Uri uri, Dictionary<string, string> @params = default, Dictionary<string, string> headers = null, bool authenticate = false, int requiredAuthorizationLevel = 0, float timeoutInSeconds = -1);

        Task<byte[]> GetBytes(Uri uri, Dictionary<string, string> @params = default, Dictionary<string, string> headers = null, bool authenticate = false, int requiredAuthorizationLevel = 0, float timeoutInSeconds = -1);
    }
}
