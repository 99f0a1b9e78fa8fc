/*
 * One HTTP request: add an authorization header pair, send it with a method and optional binary
 * response, or abort it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LEGO.IntegrationSDK.Base.Networking
{
    public interface IRequest
    {
        void AddAuthorizationHeader(KeyValuePair<string, string> kvp);
        Task<HttpResponse> SendRequest(Uri uri, String method, Boolean binaryresponse = false);
        void Abort();
    }
}
