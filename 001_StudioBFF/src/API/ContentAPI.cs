/*
 * Reads app content for a locale through BFFApiClient.SendAsync: external links, featured items,
 * and the critical and feedback notifications for one app build and OS. Each is an authorized GET.
 */
using System;
using System.Net.Http;
using System.Threading;
using Cysharp.Threading.Tasks;
using Studio.BFF.Model;
using Studio.Common.Client;

namespace Studio.BFF.API
{
    /// <summary>
    /// IContentAPI over the backend's content routes, sent with the access token.
    /// </summary>
    public class ContentAPI : BFFApiClient, IContentAPI
    {
        public ContentAPI(StudioBFFAPIConfigurationWithToken configuration) : base(configuration)
        {
        }

        public UniTask<APIResponse<ExternalLinksResponseDTO>> GetExternalLinksAsync(string locale, CancellationToken cancellationToken = default)
        {
            // The locale is escaped. These methods are not async, so a null locale throws
            // ArgumentNullException at the call, before SendAsync is reached.
            return SendAsync<ExternalLinksResponseDTO>(HttpMethod.Get, "content/external-links?locale=" + Uri.EscapeDataString(locale), null, true, cancellationToken);
        }

        public UniTask<APIResponse<AppNotificationsResponseDTO>> GetCriticalNotificationsAsync(AppTypeDTO appType, string appVersion, OSTypeDTO osType,
            string osVersion, string locale, CancellationToken cancellationToken = default)
        {
            // Uses the analytics configuration query plus locale: enums appear as member names and
            // the three strings are escaped, so each must be non-null.
            return SendAsync<AppNotificationsResponseDTO>(HttpMethod.Get, "content/notifications?appType=" + appType + "&appVersion=" + Uri.EscapeDataString(appVersion)
                + "&osType=" + osType + "&osVersion=" + Uri.EscapeDataString(osVersion) + "&locale=" + Uri.EscapeDataString(locale), null, true, cancellationToken);
        }

        public UniTask<APIResponse<FeaturedItemsResponseDTO>> GetFeaturedItemsAsync(string locale, CancellationToken cancellationToken = default)
        {
            // The locale is handled as in GetExternalLinksAsync.
            return SendAsync<FeaturedItemsResponseDTO>(HttpMethod.Get, "content/featured-items?locale=" + Uri.EscapeDataString(locale), null, true, cancellationToken);
        }

        public UniTask<APIResponse<FeedbackNotificationsResponseDTO>> GetFeedbackNotificationsAsync(AppTypeDTO appType, string appVersion, OSTypeDTO osType,
            string osVersion, string locale, CancellationToken cancellationToken = default)
        {
            // Builds the same query as GetCriticalNotificationsAsync; only the route and the reply
            // type differ.
            return SendAsync<FeedbackNotificationsResponseDTO>(HttpMethod.Get, "content/feedback-notifications?appType=" + appType + "&appVersion=" + Uri.EscapeDataString(appVersion)
                + "&osType=" + osType + "&osVersion=" + Uri.EscapeDataString(osVersion) + "&locale=" + Uri.EscapeDataString(locale), null, true, cancellationToken);
        }
    }
}
