using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.BFF.Model;
using Studio.Common.Client;

namespace Studio.BFF.API
{
    /// <summary>
    /// The backend's content: the external links for a locale and the critical notifications.
    /// </summary>
    public interface IContentAPI
    {
        UniTask<APIResponse<ExternalLinksResponseDTO>> GetExternalLinksAsync(string locale, CancellationToken cancellationToken = default);

        /// <summary>
        /// The critical notifications for this release channel, version, system and locale.
        /// </summary>
        UniTask<APIResponse<AppNotificationsResponseDTO>> GetCriticalNotificationsAsync(AppTypeDTO appType, string appVersion, OSTypeDTO osType,
            string osVersion, string locale, CancellationToken cancellationToken = default);

        UniTask<APIResponse<FeaturedItemsResponseDTO>> GetFeaturedItemsAsync(string locale, CancellationToken cancellationToken = default);

        /// <summary>
        /// The feedback prompts for this release channel, version, system and locale.
        /// </summary>
        UniTask<APIResponse<FeedbackNotificationsResponseDTO>> GetFeedbackNotificationsAsync(AppTypeDTO appType, string appVersion, OSTypeDTO osType,
            string osVersion, string locale, CancellationToken cancellationToken = default);
    }
}
