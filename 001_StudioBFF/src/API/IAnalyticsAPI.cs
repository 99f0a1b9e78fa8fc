using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.BFF.Model;
using Studio.Common.Client;

namespace Studio.BFF.API
{
    /// <summary>
    /// The backend's analytics settings for this release channel, version and system.
    /// </summary>
    public interface IAnalyticsAPI
    {
        UniTask<APIResponse<AnalyticsConfigurationDTO>> GetAnalyticsConfigurationAsync(AppTypeDTO appType, string appVersion, OSTypeDTO osType,
            string osVersion, CancellationToken cancellationToken = default);
    }
}
