namespace LEGO.IntegrationSDK.Base.Networking
{
    /// <summary>
    /// HTTP method names as Request sends them.
    /// </summary>
    public static class HttpStrings
    {
        public const string RequestMethod_Get = "GET";
        public const string RequestMethod_Post = "POST";
        public const string RequestMethod_Put = "PUT";
        public const string RequestMethod_Delete = "DELETE";
        public const string RequestMethod_Head = "HEAD";
    }
}
