/*
 * Builds an IRequest from a Uri plus raw bytes, a string body or a Unity form, together with
 * headers and query parameters.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LEGO.IntegrationSDK.Base.Networking
{
    public interface IRequestFactory
    {
        IRequest CreateRequest(Uri uri, byte[] rawdata = null, string body = null, WWWForm form = null, System.Collections.Generic.Dictionary<string, string> headers = null, Dictionary<string, string> querryParams = null);
    }
}
