/*
 * Supplies the tracking configuration asynchronously; SnowplowTracking awaits it once for every
 * event it sends.
 */
using Cysharp.Threading.Tasks;

namespace Studio.Snowplow.Tracking
{
    public interface IConfigurationProvider
    {
        UniTask<IConfiguration> GetConfigurationAsync();
    }
}
