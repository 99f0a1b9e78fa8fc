/*
 * Request header names, turned into header text through Identifier() when requests are built.
 */
namespace LEGO.IntegrationSDK.Base.Networking
{
    public enum HTTPHeaderRequestField
    {
        IfModifiedSince = 0,
        ContentType = 1,
        Accept = 2
    }
}
