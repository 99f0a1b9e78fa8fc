/*
 * Builds the tracker configuration from the analytics endpoint's response, optionally adjusted by
 * a local override, and caches the result. GetConfigurationAsync sends the app type, version and
 * OS to the analytics API and maps the Snowplow and compliant-tracking sections. It then either
 * uses them directly with the production environment or passes them to HandleOverrideSettings.
 * After the first success, every call returns the cache without a request. A failure throws and
 * caches nothing, so the next call tries again.
 */
using Cysharp.Threading.Tasks;
using JetBrains.Annotations;
using Studio.Application.Mapping;
using Studio.Application.Services.StudioSnowplowTracking;
using Studio.BFF.API;
using Studio.BFF.Model;
using Studio.Common.Client;
using Studio.Snowplow.Tracking;
using System;
using Script.Services.Info;
using UnityEngine;
using Zenject;
using OSType = Script.Services.Info.OSType;
using Environment = Studio.Snowplow.Tracking.Environment;

namespace Script.Services.Tracking
{
    public class TrackingConfigurationProvider : IConfigurationProvider
    {
        /// <summary>
        /// Collector address used when local Snowplow Micro testing is turned on in the override.
        /// </summary>
        public const string LocalSnowplowCollectorEndpoint = "localhost:9090";
        public const string SnowplowDetailsErrorMessage = "Failed to get Snowplow Configuration Details for Studio";
        
        private readonly IAnalyticsAPI _analyticsAPI;
        private readonly IAppVersionService _appVersionService;
        private readonly ISystemInfoService _systemInfoService;
        /// <summary>
        /// May be null because injection is optional; it is only read behind a null-conditional
        /// check.
        /// </summary>
        [CanBeNull]
        private readonly ITrackingOverrideConfiguration _overrideConfiguration;
        
        /// <summary>
        /// Stays null until the first successful build.
        /// </summary>
        private IConfiguration _cachedConfiguration;
        
        public TrackingConfigurationProvider([InjectOptional] ITrackingOverrideConfiguration overrideConfiguration, IAppVersionService appVersionService, ISystemInfoService systemInfoService, IAnalyticsAPI analyticsAPI)
        {
            _overrideConfiguration = overrideConfiguration;
            _appVersionService = appVersionService;
            _systemInfoService = systemInfoService;
            _analyticsAPI = analyticsAPI;
        }

        public async UniTask<IConfiguration> GetConfigurationAsync()
        {
            if (_cachedConfiguration != null)
            {
                return _cachedConfiguration;
            }

            var appType = _appVersionService.IsEarlyAccess ? AppTypeDTO.EarlyAccess : AppTypeDTO.Release;
            var appVersion = _appVersionService.AppVersion.ToString();
            
            // An unsupported OS is wrapped in an ApplicationException that carries the Snowplow
            // error message.
            var osType = _systemInfoService.OSType switch
            {
                OSType.MacOS => OSTypeDTO.Mac,
                OSType.Win32 => OSTypeDTO.Win32,
                OSType.Win64 => OSTypeDTO.Win64,
                _ => throw new ApplicationException(SnowplowDetailsErrorMessage, new NotSupportedException("Unsupported OS"))
            };
            
            var osName = _systemInfoService.OSVersion;
            // This request passes no cancellation token.
            var analyticsConfigurationResponse = await _analyticsAPI.GetAnalyticsConfigurationAsync(appType, appVersion, osType, osName);
            
            // A non-200 response throws with its status and error text before anything is cached.
            if (analyticsConfigurationResponse.StatusCode != (int)System.Net.HttpStatusCode.OK)
            {
                throw new StudioWebServiceException(SnowplowDetailsErrorMessage, analyticsConfigurationResponse.StatusCode, analyticsConfigurationResponse.ErrorText);
            }
            var studioTrackerConfig = analyticsConfigurationResponse.Data.SnowplowTrackerConfiguration.MapToDataModel();
            var lcTrackerConfig = analyticsConfigurationResponse.Data.LegoCompliantTrackingConfiguration.MapToDataModel();

            
            StudioTrackingConfiguration analyticsConfiguration;
            // The override applies only when it exists and Enable is true; a null override or
            // Enable false keeps the server values.
            if(_overrideConfiguration?.Enable == true)
            {
                analyticsConfiguration = HandleOverrideSettings(_overrideConfiguration, studioTrackerConfig, lcTrackerConfig);
            }
            else
            {
                // Uses the server values with the environment fixed to production and the
                // unconsented collector endpoint.
                analyticsConfiguration = new StudioTrackingConfiguration(
                                                                  studioTrackerConfig.ApplicationNamespace,
                                                                  studioTrackerConfig.ApplicationId,
                                                                  Environment.Production,
                                                                  studioTrackerConfig.UnconsentedTrackingCollectorEndpoint,
                                                                  lcTrackerConfig.AllowedCountriesEndpoint);
            }

            _cachedConfiguration = analyticsConfiguration;
            return analyticsConfiguration;
        }

        private static StudioTrackingConfiguration HandleOverrideSettings(ITrackingOverrideConfiguration overrideConfiguration, SnowplowTrackerConfiguration trackerConfig, LEGOCompliantTrackingConfiguration compliantTrackingConfig)
        {
            var snowplowEnvironment = Environment.Production;
            string collectorEndpoint;
            
            // Local testing takes precedence over any custom collector endpoint and switches the
            // environment to test.
            if (overrideConfiguration.EnableLocalSnowplowMicroTesting)
            {
                snowplowEnvironment = Environment.Test;
                collectorEndpoint = LocalSnowplowCollectorEndpoint;
            }
            else
            {
                // A null or empty override endpoint falls back to the server's endpoint; for
                // example, an empty override with server endpoint E gives E.
                collectorEndpoint = string.IsNullOrEmpty(overrideConfiguration.SnowplowCollectorEndpoint) ? trackerConfig.UnconsentedTrackingCollectorEndpoint : overrideConfiguration.SnowplowCollectorEndpoint; 
            }
            
            // Namespace, app id and allowed-countries endpoint always come from the server,
            // whatever the override sets.
            return new StudioTrackingConfiguration(
                                            trackerConfig.ApplicationNamespace,
                                            trackerConfig.ApplicationId, 
                                            snowplowEnvironment,
                                            collectorEndpoint,  
                                            compliantTrackingConfig.AllowedCountriesEndpoint);
        }        
    }
}
