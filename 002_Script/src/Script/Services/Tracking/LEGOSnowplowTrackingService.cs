/*
 * Forwards app signals to the Snowplow tracker, gated by an analytics configuration fetched from
 * the server. Initialize subscribes to each signal type that the mappers name, then fetches the
 * configuration in the background. Mapped events wait on the initialization task, so anything
 * fired before the fetch finishes is held until the enabled set is known. An event is tracked only
 * when tracking is enabled and its name is in that set, with extra contexts from each enricher
 * attached. Dispose unsubscribes, cancels the fetch and disposes the tracker when it is
 * disposable.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using Script.Preference;
using Script.Services.Info;
using Studio.Application.Mapping;
using Studio.Application.Mapping.StudioSnowplowTracking;
using Studio.Application.Services.StudioSnowplowTracking.Enricher;
using Studio.BFF.API;
using Studio.BFF.Model;
using Studio.Common.Client;
using Studio.DataModel.BackendData;
using Studio.Snowplow.Tracking;
using Zenject;
using Debug = UnityEngine.Debug;

namespace Script.Services.Tracking
{
    public class LEGOSnowplowTrackingService : IInitializable, IDisposable
    {
        public const string FailedAnalyticsConfigurationMessage = "Failed to get Analytics Configuration.";
        public const string FailedToTrackEventMessageTemplate = "Failed to track event: {0}";
        
        private readonly IAnalyticsAPI _analyticsAPI;
        private readonly IAppVersionService _appVersionService;
        private readonly List<ITrackingContextEnricher> _contextEnrichers;
        /// <summary>
        /// Event names the server configuration marked enabled. They are filled once during
        /// initialization and checked by FilterAndTrack.
        /// </summary>
        private readonly HashSet<string> _enabledTrackingEventNames = new();
        private readonly IStoredUserInfoPreference _storedUserInfoPreference;
        private readonly CancellationTokenSource _initializationCancellationTokenSource = new();
        /// <summary>
        /// Completes true on success or when analytics is switched off, and false on failure. Every
        /// queued event awaits it.
        /// </summary>
        private readonly UniTaskCompletionSource<bool> _initializationTask = new();
        private readonly SignalBus _signalBus;
        /// <summary>
        /// Maps a signal type to the mappers that handle it. Its keys are exactly the types
        /// subscribed on the signal bus, which Dispose relies on to unsubscribe.
        /// </summary>
        private readonly Dictionary<Type, List<ISignalToTrackingContextMapper>> _typeToSignalMappers = new();
        private readonly List<ISignalToTrackingContextMapper> _signalMappers;
        private readonly ISystemInfoService _systemInfoService;
        private readonly ITracking _tracking;
        /// <summary>
        /// Written only in InitializeTrackerAsync before the initialization task completes, so code
        /// running after that await sees the final value.
        /// </summary>
        private bool _isEnabled;

        public LEGOSnowplowTrackingService(IAnalyticsAPI analyticsAPI, IAppVersionService appVersionService,
                                           ISystemInfoService systemInfoService, ITracking tracking, List<ISignalToTrackingContextMapper> signalMappers,
                                           List<ITrackingContextEnricher> contextEnrichers, IStoredUserInfoPreference storedUserInfoPreference,
                                           SignalBus signalBus)
        {
            _analyticsAPI = analyticsAPI;
            _appVersionService = appVersionService;
            _systemInfoService = systemInfoService;
            _tracking = tracking;
            _signalMappers = signalMappers;
            _contextEnrichers = contextEnrichers;
            _storedUserInfoPreference = storedUserInfoPreference;
            _signalBus = signalBus;
        }

        public void Dispose()
        {
            foreach (var type in _typeToSignalMappers.Keys)
            {
                _signalBus.Unsubscribe(type, OnSignalFired);
            }
            
            _initializationCancellationTokenSource?.Cancel();
            _initializationCancellationTokenSource?.Dispose();

            // The tracker is disposed only when its runtime type implements IDisposable.
            switch (_tracking)
            {
                case IDisposable disposableTracker:
                    disposableTracker.Dispose();
                    break;
            }
        }

        public void Initialize()
        {
            // Subscribing before the fetch means signals fired during the fetch are captured and
            // wait in AwaitInitialization.
            SubscribeToMappedSignals(_signalMappers, _typeToSignalMappers);
            InitializeTrackerAsync(_initializationCancellationTokenSource.Token).Forget();
        }
        
        private void SubscribeToMappedSignals(List<ISignalToTrackingContextMapper> signalMappers, Dictionary<Type, List<ISignalToTrackingContextMapper>> typeToSignalToContextMap)
        {
            // A null or empty mapper list leaves nothing subscribed.
            if (signalMappers is not { Count: > 0 })
            {
                return;
            }
            
            foreach (var contextMapper in signalMappers)
            {
                foreach (var signal in contextMapper.MappableSignals)
                {
                    // The bus is subscribed once per signal type, on the first mapper that names
                    // it. Later mappers for the same type are only appended, so one firing reaches
                    // all of them.
                    if (!typeToSignalToContextMap.TryGetValue(signal, out var contextList))
                    {
                        contextList = new List<ISignalToTrackingContextMapper>();
                        typeToSignalToContextMap[signal] = contextList;
                        _signalBus.Subscribe(signal, OnSignalFired);
                    }
                    
                    contextList.Add(contextMapper);
                }
            }
        }

        private void OnSignalFired(object signal)
        {
            var signalType = signal.GetType();
            
            // The lookup uses the exact runtime type, so a derived signal type that was not
            // registered itself is ignored.
            if (!_typeToSignalMappers.TryGetValue(signalType, out var contextMappers))
            {
                return;
            }

            foreach (var contextMapper in contextMappers)
            {
                // Every mapper for the type is tried, and each successful mapping becomes a
                // separate tracked event. A mapper that returns true with a null context is logged
                // and skipped.
                if (contextMapper.TryMap(signal, out var mappedContext))
                {
                    if (mappedContext == null)
                    {
                        Debug.LogError(new ApplicationException($"Failed to map signal {signal.GetType()}"));
                        continue;
                    }

                    // Fire-and-forget: the closure waits for initialization, then tracks only if
                    // tracking ended up enabled.
                    AwaitInitialization(() => FilterAndTrack(mappedContext)).Forget();
                }
            }
        }
        
        private async UniTask<AnalyticsConfiguration> GetAnalyticsConfigurationAsync(CancellationToken cancellationToken)
        {
            var appType = _appVersionService.IsEarlyAccess ? AppTypeDTO.EarlyAccess : AppTypeDTO.Release;
            var appVersion = _appVersionService.AppVersion.ToString();
            
            // Any other OS throws; InitializeTrackerAsync catches it and leaves tracking disabled.
            var osType = _systemInfoService.OSType switch
            {
                OSType.MacOS => OSTypeDTO.Mac,
                OSType.Win32 => OSTypeDTO.Win32,
                OSType.Win64 => OSTypeDTO.Win64,
                _ => throw new NotSupportedException("Unsupported OS")
            };
            
            var osName = _systemInfoService.OSVersion;
            var analyticsConfigurationResponse = await _analyticsAPI.GetAnalyticsConfigurationAsync(appType, appVersion, osType, osName, cancellationToken);
            // Any status other than 200 throws with the response's status code and error text.
            if (analyticsConfigurationResponse.StatusCode != (int)HttpStatusCode.OK)
            {
                throw new StudioWebServiceException(FailedAnalyticsConfigurationMessage, analyticsConfigurationResponse.StatusCode, analyticsConfigurationResponse.ErrorText);
            }

            return analyticsConfigurationResponse.Data.MapToDataModel();
        }

        private void FilterAndTrack(ITrackingContext trackingEvent)
        {
            try
            {
                // Events whose name the server did not enable are dropped silently.
                if (!_enabledTrackingEventNames.Contains(trackingEvent.Name))
                {
                    return;
                }

                var additionalEvents = new List<ITrackingContext>();

                // Contexts from all enrichers are concatenated in list order and sent alongside
                // the event.
                foreach (var contextEnricher in _contextEnrichers)
                {
                    var extraEvents = contextEnricher.GetAdditionalContexts(trackingEvent);
                    additionalEvents.AddRange(extraEvents);
                }
                _tracking.Track(trackingEvent, additionalEvents.ToArray());
            }
            catch (Exception e)
            {
                Debug.LogException(new ApplicationException(string.Format(FailedToTrackEventMessageTemplate, trackingEvent.Name), e));
            }
        }
        
        private async UniTask InitializeTrackerAsync(CancellationToken cancellationToken = default)
        {
            try
            {
                var analyticsConfiguration = await GetAnalyticsConfigurationAsync(cancellationToken);
                
                // When analytics is switched off globally, the task still completes so that queued
                // callbacks are released and then discarded.
                if (!analyticsConfiguration.IsEnabled)
                {
                    _isEnabled = false;
                    _initializationTask.TrySetResult(true);
                    return;
                }

                foreach(var eventConfiguration in analyticsConfiguration.AnalyticsEventConfigurations)
                {
                    if(eventConfiguration.IsEnabled)
                    {
                        _enabledTrackingEventNames.Add(eventConfiguration.Name);
                    }
                }

                // A global enable with no individual event enabled also counts as disabled.
                _isEnabled = _enabledTrackingEventNames.Count > 0;
                
                if (_isEnabled)
                {
                    // A blank IP address is passed as null. The subject is set only when something
                    // will be tracked.
                    string ipAddress = string.IsNullOrWhiteSpace(analyticsConfiguration.ClientIpAddress) ? null : analyticsConfiguration.ClientIpAddress;
                    _tracking.SetSubject(_storedUserInfoPreference.Id.Value, ipAddress);
                }

                _initializationTask.TrySetResult(true);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                _isEnabled = false;
                _initializationTask.TrySetResult(false);
            }
        }

        private async UniTask AwaitInitialization(Action callback)
        {
            // All callers await the same completion source; once it has completed, later calls
            // continue immediately.
            await _initializationTask.Task;

            if (_isEnabled)
            {
                callback?.Invoke();
            }
        }
    }
}
