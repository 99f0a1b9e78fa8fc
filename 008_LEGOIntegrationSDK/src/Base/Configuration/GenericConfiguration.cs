/*
 * Empty base type that the generic load, cache and parse helpers constrain T to.
 */
namespace LEGO.IntegrationSDK.Base.Configuration
{
    public class GenericConfiguration
    {
    }
}
