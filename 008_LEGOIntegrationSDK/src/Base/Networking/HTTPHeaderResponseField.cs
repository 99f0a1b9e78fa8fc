/*
 * Response header names: the entity tag and the last-modified time.
 */
namespace LEGO.IntegrationSDK.Base.Networking
{
    public enum HTTPHeaderResponseField
    {
        ETag = 0,
        LastModified = 1
    }
}
