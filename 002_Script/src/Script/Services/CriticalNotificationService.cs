/*
 * Fetches the critical notifications for the running app from the content API and turns each one
 * into a flat CriticalNotification, leaving out any the user has already dismissed.
 * LoadCriticalNotificationsAsync builds the request from the app's release channel, version and
 * operating system. It then filters the response through the dismissal preferences and maps each
 * remaining entry. DismissCriticalNotification writes to the same preferences, so a dismissed
 * notification is left out of every later load. FeedbackNotification is a separate model, mapped
 * from its own DTO.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Script.Preference;
using Script.Services.Info;
using Studio.Application.Services;
using Studio.BFF.API;
using Studio.BFF.Model;
using Studio.Application.Signals;
using Zenject;

namespace Script.Services
{
    public class CriticalNotification
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string Content { get; set; }
        public string ImageUrl { get; set; }
        public string ConfirmText { get; set; }
        public bool EnableDismiss { get; set; }
        public string DismissText { get; set; }
        public bool EnableUpdate { get; set; }
        public string UpdateText { get; set; }
        public string LinkTitle { get; set; }
        public string LinkUrl { get; set; }

        /// <summary>
        /// Copies the DTO field by field. Each null-conditional stops a missing image, button,
        /// toggle or link from throwing, and ?? false makes a missing toggle or update button read
        /// as disabled.
        /// </summary>
        public static CriticalNotification Map(AppNotificationDTO dto)
            => new()
            {
                Id = dto.Id,
                Title = dto.Title,
                Content = dto.Content,
                ImageUrl = dto.Image?.Url,
                ConfirmText = dto.ConfirmButton?.Text,
                EnableDismiss = dto.DismissToggle?.Enabled ?? false,
                DismissText = dto.DismissToggle?.Text,
                EnableUpdate = dto.UpdateButton?.Enabled ?? false,
                UpdateText = dto.UpdateButton?.Text,
                LinkTitle = dto.LearnMoreLink?.Text,
                LinkUrl = dto.LearnMoreLink?.Href
            };
    }   
    
    public class CriticalNotificationService : ICriticalNotificationService
    {
        private readonly ICriticalNotificationPreferences _preferences;
        private readonly IContentAPI _contentAPI;
        private readonly IAppVersionService _appVersionService;
        private readonly ISystemInfoService _systemInfoService;
        public CriticalNotificationService(ICriticalNotificationPreferences preferences, IContentAPI contentAPI, IAppVersionService appVersionService, ISystemInfoService systemInfoService)
        {
            _preferences = preferences;
            _contentAPI = contentAPI;
            _appVersionService = appVersionService;
            _systemInfoService = systemInfoService;
        }

        public async UniTask<List<CriticalNotification>> LoadCriticalNotificationsAsync()
        {
            // Early-access builds ask for early-access notifications; every other build asks for
            // release ones.
            AppTypeDTO appType = _appVersionService.IsEarlyAccess ? AppTypeDTO.EarlyAccess : AppTypeDTO.Release;
            var appVersion = _appVersionService.AppVersion.ToString();
            // Only macOS, 32-bit Windows and 64-bit Windows map to a request OS type. Any other OS
            // throws here, before any request is sent.
            OSTypeDTO osType = _systemInfoService.OSType switch
            {
                OSType.MacOS => OSTypeDTO.Mac,
                OSType.Win32 => OSTypeDTO.Win32,
                OSType.Win64 => OSTypeDTO.Win64,
                _ => throw new NotSupportedException("Unsupported OS")
            };
            var osVersion = _systemInfoService.OSVersion;

            // The language argument is fixed to "en", so this call never asks for localized
            // results.
            var response =
                await _contentAPI.GetCriticalNotificationsAsync(appType, appVersion, osType, osVersion, "en");

            // Any status other than 200 becomes a StudioWebServiceException carrying the code and
            // the error text, so callers never get a list from a failed call.
            if (response.StatusCode != 200)
            {
                throw new StudioWebServiceException("Failed to load critical notifications.", response.StatusCode, response.ErrorText);
            }
            
            var notifications = new List<CriticalNotification>();
           
            // A null Data, a null list or an empty list all give an empty result rather than an
            // exception.
            if (response.Data?.Notifications is { Count: > 0 })
                notifications.AddRange(
                    response.Data.Notifications
                        .Where(Filter)
                        .Select(CriticalNotification.Map));

            return notifications;
        }

        /// <summary>
        /// Keeps a notification only if the preferences have no dismissal recorded for its Id.
        /// </summary>
        private bool Filter(AppNotificationDTO notification)
        {
            return !_preferences.IsCriticalNotificationDismissed(notification.Id);
        }

        /// <summary>
        /// Records the dismissal by Id in the preferences. Lists that were already returned are not
        /// changed, so the dismissal only shows on the next load.
        /// </summary>
        public void DismissCriticalNotification(CriticalNotification notification)
        {
            // A notification whose DTO did not enable the dismiss toggle cannot be dismissed, and
            // the call throws instead.
            if(!notification.EnableDismiss)
                throw new InvalidOperationException($"Notification {notification.Id} does not support dismiss.");
            
            _preferences.SetCriticalNotificationDismissed(notification.Id, true);
        }
    }

    public class FeedbackNotification
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public Studio.Application.RuntimeInfo.DataTypes.StudioFeatureTag FeatureTag { get; set; }
        public int MinUses { get; set; }
        public int MaxAppearances { get; set; }
        public int ShowDelay { get; set; }
        public TimeSpan ActivationCooldown { get; set; }
        public string Prompt { get; set; }
        public string ConfirmText { get; set; }
        public string DismissText { get; set; }
        public string ConfirmationTitle { get; set; }
        public string ConfirmationText { get; set; }
        public string ConfirmationImageUrl { get; set; }
        /// <summary>
        /// Starts at DateTime.MinValue rather than at the current time.
        /// </summary>
        public DateTime LastActivation { get; set; }
        public static FeedbackNotification Map(FeedbackNotificationDTO dto)
            => new()
            {
                Id = dto.Id,
                Title = dto.Title,
                FeatureTag = Enum.Parse<Studio.Application.RuntimeInfo.DataTypes.StudioFeatureTag>(dto.FeatureTag),
                MinUses = dto.MinUses,
                MaxAppearances = dto.MaxAppearances,
                ShowDelay = dto.ShowDelay,
                ActivationCooldown = TimeSpan.FromSeconds(dto.ActivationCooldown),
                Prompt = dto.Prompt,
                ConfirmText = dto.ConfirmText,
                DismissText = dto.DismissText,
                ConfirmationTitle = dto.ConfirmationTitle,
                ConfirmationText = dto.ConfirmationText,
                ConfirmationImageUrl = dto.ConfirmationImage?.Url,
                LastActivation = DateTime.MinValue,
            };
    }
}
