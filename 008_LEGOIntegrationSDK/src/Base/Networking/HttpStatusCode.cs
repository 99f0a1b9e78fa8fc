namespace LEGO.IntegrationSDK.Base.Networking
{
    /// <summary>
    /// Status codes HttpService compares with and reports. The two timeouts are the HTTP codes for
    /// a request timeout (408) and, for a request that got no answer at all, a gateway timeout (504).
    /// </summary>
    public enum HttpStatusCode
    {
        SUCCESS_OK = 200,
        SUCCESS_CREATED = 201,
        TIMEOUT_REQUEST = 408,
        TIMEOUT_UPDATE = 504
    }
}
