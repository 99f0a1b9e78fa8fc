/*
 * Accepted content types; ConfigurationManager turns JSON into header text through Identifier().
 */
namespace LEGO.IntegrationSDK.Base.Networking
{
    public enum HTTPHeaderAcceptedContent
    {
        JSON = 0
    }
}
