/*
 * A plain mutable result of an HTTP call: text or raw body, status code, headers, and any
 * exception captured instead of thrown.
 */
using System;
using System.Collections.Generic;

namespace LEGO.IntegrationSDK.Base.Networking
{
    public class HttpResponse
    {
        public string Data;
        public byte[] RawData;
        public int StatusCode;
        public Exception Exception;
        public Dictionary<string, string> Headers;
    }
}
