/*
 * Creates each IRequest as a Request built from the given URI, payload, headers and query
 * parameters, leaving the authentication flag at its default of false.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LEGO.IntegrationSDK.Base.Networking
{
    public class RequestFactory : IRequestFactory
    {
        public IRequest CreateRequest(Uri uri, byte[] rawdata = null, string body = null, WWWForm form = null, Dictionary<string, string> headers = null, Dictionary<string, string> querryParams = null)
        {
            return new Request(uri, rawdata, body, form, headers, querryParams);
        }
    }
}
