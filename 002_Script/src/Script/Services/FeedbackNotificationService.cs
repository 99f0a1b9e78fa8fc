/*
 * Loads feedback prompts from the content API once at startup and drops those already confirmed,
 * those dismissed too often, and those whose feature tag does not parse. The rest are grouped by
 * feature tag. Each FeatureTagActivatedSignal waits for that load to finish. It then counts a use
 * for every prompt on that tag whose cooldown has elapsed, and raises NotificationReadyToShow for
 * the first one that has reached its minimum use count, only once until Initialize runs again. The
 * view layer reports back through the confirmed and dismissed handlers, which reset stored use
 * counts and may remove prompts from the in-memory map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Script.PriviNex.Analytics;
using Script.Preference;
using Script.Services.Info;
using Studio.Application.RuntimeInfo.DataTypes;
using Studio.Application.Signals;
using Studio.BFF.API;
using Studio.BFF.Model;
using Studio.Common.Client;
using UnityEngine;
using Zenject;

namespace Script.Services
{
    public class FeedbackNotificationService : IFeedbackNotificationService, IInitializable, IDisposable
    {
        readonly IAppVersionService _appVersionService;
        readonly ISystemInfoService _systemInfoService;
        readonly IContentAPI _contentAPI;
        readonly IFeedbackNotificationPreferences _notificationPreferences;
        readonly IStudioAnalyticsService _studioAnalyticsService;
        readonly SignalBus _signalBus;

        public event Action<FeedbackNotification> NotificationReadyToShow;

        /// <summary>
        /// Settled once by InitializeAsync, since only the first TrySet call takes effect. Signal
        /// handlers await it so that no signal is processed against the empty map that exists
        /// before loading ends.
        /// </summary>
        readonly UniTaskCompletionSource _initializationCompletionSource = new UniTaskCompletionSource();

        /// <summary>
        /// Holds only prompts that passed FilterNotification, keyed by feature tag. The lists
        /// shrink as prompts are confirmed or reach their dismissal limit.
        /// </summary>
        readonly Dictionary<StudioFeatureTag, List<FeedbackNotification>> _notificationsByFeatureTag =
            new Dictionary<StudioFeatureTag, List<FeedbackNotification>>();

        /// <summary>
        /// Limits NotificationReadyToShow to one raise. Later eligible prompts still record uses
        /// but are not shown.
        /// </summary>
        bool _hasShownNotificationThisSession;

        public FeedbackNotificationService(IAppVersionService appVersionService, ISystemInfoService systemInfoService,
            IContentAPI contentAPI, IFeedbackNotificationPreferences notificationPreferences,
            IStudioAnalyticsService studioAnalyticsService, SignalBus signalBus)
        {
            _appVersionService = appVersionService;
            _systemInfoService = systemInfoService;
            _contentAPI = contentAPI;
            _notificationPreferences = notificationPreferences;
            _studioAnalyticsService = studioAnalyticsService;
            _signalBus = signalBus;
        }

        public void Initialize()
        {
            // The load is started without awaiting it. Signals that arrive while it runs wait on
            // the completion source instead of being handled against an empty map.
            InitializeAsync().Forget();
            _signalBus.Subscribe<FeatureTagActivatedSignal>(HandleFeatureTagActivatedSignal);
            _hasShownNotificationThisSession = false;
        }

        public void Dispose()
        {
            // TryUnsubscribe is used so that Dispose does not throw when no subscription exists.
            _signalBus.TryUnsubscribe<FeatureTagActivatedSignal>(HandleFeatureTagActivatedSignal);
        }

        void HandleFeatureTagActivatedSignal(FeatureTagActivatedSignal signal)
        {
            HandleFeatureTagActivatedSignalAsync(signal).Forget();
        }

        async UniTask HandleFeatureTagActivatedSignalAsync(FeatureTagActivatedSignal signal)
        {
            // Captured before awaiting the load, so cooldowns are measured from when the feature
            // was used rather than from when initialization finished.
            DateTime timeOfSignal = DateTime.UtcNow;

            await _initializationCompletionSource.Task;

            // Tags that have no loaded prompts, or whose prompts have all been removed, stop here.
            if (!_notificationsByFeatureTag.TryGetValue(signal.FeatureTag, out List<FeedbackNotification> notifications)
                || notifications.Count == 0)
            {
                return;
            }

            for (int i = 0; i < notifications.Count; i++)
            {
                FeedbackNotification notification = notifications[i];

                // Example: with a one-hour cooldown and a last activation at 10:00, a signal at
                // 10:30 is skipped and one at 11:00 counts.
                bool canRun = timeOfSignal - notification.LastActivation >= notification.ActivationCooldown;

                if (!canRun)
                {
                    continue;
                }

                // The count is stored before the threshold check, so the use is kept even when
                // nothing is shown.
                int uses = _notificationPreferences.GetFeatureUsesForFeedbackNotification(notification.Id);
                uses += 1;
                _notificationPreferences.SetFeatureUsesForFeedbackNotification(notification.Id, uses);

                // Starts the next cooldown window whether or not the prompt is shown.
                notification.LastActivation = timeOfSignal;

                // Example: MinUses 3 with 2 stored uses becomes 3 here, so the prompt triggers.
                // Counts keep rising past MinUses until a confirm or dismiss resets them to 0.
                bool wasTriggered = uses >= notification.MinUses;

                // Only the first triggered prompt is raised. The loop still continues so that the
                // remaining prompts on this tag record their uses.
                if (wasTriggered && !_hasShownNotificationThisSession)
                {
                    _hasShownNotificationThisSession = true;
                    NotificationReadyToShow?.Invoke(notification);
                }
            }
        }

        /// <summary>
        /// Marks the prompt confirmed so FilterNotification excludes it on later loads. It then
        /// resets its use count, reports the rating to analytics and drops the prompt from the
        /// current map.
        /// </summary>
        public void HandleFeedbackNotificationConfirmed(FeedbackNotification notification, int rating)
        {
            _notificationPreferences.SetFeedbackNotificationConfirmed(notification.Id, true);
            _notificationPreferences.SetFeatureUsesForFeedbackNotification(notification.Id, 0);
            SubmitRating(notification, rating);
            RemoveNotification(notification);
        }

        public void HandleFeedbackNotificationDismissed(FeedbackNotification notification)
        {
            // Increments the stored dismissal count and resets uses, so the prompt must reach
            // MinUses again before it can reappear.
            int times = _notificationPreferences.GetTimesFeedbackNotificationDismissed(notification.Id);
            times += 1;
            _notificationPreferences.SetTimesFeedbackNotificationDismissed(notification.Id, times);
            _notificationPreferences.SetFeatureUsesForFeedbackNotification(notification.Id, 0);

            // A negative MaxAppearances means no limit. Example: MaxAppearances 2 with one earlier
            // dismissal gives times 2 here, so the prompt is removed now and filtered out on later
            // loads.
            bool hasReachedMaxAppearances = notification.MaxAppearances >= 0 && times >= notification.MaxAppearances;

            if (hasReachedMaxAppearances)
            {
                RemoveNotification(notification);
            }
        }

        void RemoveNotification(FeedbackNotification notification)
        {
            // Does nothing if the tag is absent or the prompt is no longer in its list.
            if (_notificationsByFeatureTag.TryGetValue(notification.FeatureTag,
                    out List<FeedbackNotification> notifications))
            {
                notifications.Remove(notification);
            }
        }

        void SubmitRating(FeedbackNotification notification, int rating)
        {
            // Sends the prompt id, its feature tag as text and the rating in one analytics event.
            var analyticsEvent = new FeedbackNotificationSubmittedAnalyticsEvent(notification.Id,
                notification.FeatureTag.ToString(), rating);
            _studioAnalyticsService.ReportAnalyticsEvent(analyticsEvent);
        }

        async UniTask InitializeAsync()
        {
            try
            {
                // Filtering runs against preferences before mapping, so confirmed or
                // over-dismissed prompts never enter the map.
                UniTask<List<FeedbackNotificationDTO>> notificationLoadTask = LoadFeedbackNotificationsAsync();
                List<FeedbackNotification> notifications = (await notificationLoadTask)
                    .Where(FilterNotification)
                    .Select(FeedbackNotification.Map)
                    .ToList();

                // The map is rebuilt from scratch from this load's results.
                _notificationsByFeatureTag.Clear();
                foreach (var notification in notifications)
                {
                    // Creates the list for a tag the first time that tag is seen, then appends.
                    // Prompts keep the order in which the API returned them.
                    if (!_notificationsByFeatureTag.TryGetValue(notification.FeatureTag,
                            out List<FeedbackNotification> notificationList))
                    {
                        notificationList = new List<FeedbackNotification>();
                        _notificationsByFeatureTag.Add(notification.FeatureTag, notificationList);
                    }

                    notificationList.Add(notification);
                }

                // Releases every handler waiting in HandleFeatureTagActivatedSignalAsync.
                _initializationCompletionSource.TrySetResult();
            }
            catch (OperationCanceledException)
            {
                // Cancellation is passed on to waiting handlers as cancellation and is not logged.
                _initializationCompletionSource.TrySetCanceled();
            }
            catch (Exception e)
            {
                // Any other failure, including the unsupported-OS exception from
                // LoadFeedbackNotificationsAsync, is logged and stored so that waiting handlers
                // fault as well.
                Debug.LogException(e);
                _initializationCompletionSource.TrySetException(e);
            }
        }

        async UniTask<List<FeedbackNotificationDTO>> LoadFeedbackNotificationsAsync()
        {
            // Builds request parameters from the release channel, app version and OS. A non-200
            // response or missing data becomes an empty list, so a failed request leaves the
            // service with no prompts instead of faulting.
            AppTypeDTO appType = _appVersionService.IsEarlyAccess ? AppTypeDTO.EarlyAccess : AppTypeDTO.Release;
            string appVersion = _appVersionService.AppVersion.ToString();

            Info.OSType osType = _systemInfoService.OSType;
            OSTypeDTO osTypeDTO;
            // Only the three listed OS values map to request values. Anything else throws, and the
            // general catch in InitializeAsync handles it.
            switch (osType)
            {
                case Info.OSType.MacOS:
                    osTypeDTO = OSTypeDTO.Mac;
                    break;
                case Info.OSType.Win32:
                    osTypeDTO = OSTypeDTO.Win32;
                    break;
                case Info.OSType.Win64:
                    osTypeDTO = OSTypeDTO.Win64;
                    break;
                default:
                    throw new NotSupportedException("Unsupported OS");
            }

            string osVersion = _systemInfoService.OSVersion;
            // The request always asks for English content.
            const string languageCode = "en";

            APIResponse<FeedbackNotificationsResponseDTO> response = await _contentAPI.GetFeedbackNotificationsAsync(
                appType, appVersion, osTypeDTO, osVersion, languageCode);

            if (response.StatusCode != 200)
            {
                Debug.LogError($"Failed to load feedback notifications: {response.StatusCode} ({response.ErrorText})");
                return new List<FeedbackNotificationDTO>();
            }

            return response.Data?.FeedbackNotifications ?? new List<FeedbackNotificationDTO>();
        }

        bool FilterNotification(FeedbackNotificationDTO notification)
        {
            // Rejects prompts already confirmed, prompts dismissed up to their MaxAppearances, and
            // prompts whose FeatureTag text fails to parse as a StudioFeatureTag. A MaxAppearances
            // of 0 is excluded here before the prompt is ever shown.
            bool isConfirmed = _notificationPreferences.IsFeedbackNotificationConfirmed(notification.Id);
            if (isConfirmed)
            {
                return false;
            }

            int maxAppearances = notification.MaxAppearances;
            int appearances = _notificationPreferences.GetTimesFeedbackNotificationDismissed(notification.Id);
            bool hasReachedMaxAppearances = maxAppearances >= 0 && appearances >= maxAppearances;
            if (hasReachedMaxAppearances)
            {
                return false;
            }

            if (!Enum.TryParse(notification.FeatureTag, out StudioFeatureTag featureTag))
            {
                return false;
            }

            return true;
        }
    }
}
