/*
 * Ties Unity Analytics data collection to the user's opt-in preference. Initialize cancels any
 * earlier run, starts InitializeAsync and subscribes to data-deletion signals. InitializeAsync
 * waits for Unity Services, starts collection if the user has already opted in, and then follows
 * later preference changes. The _listening flag records whether collection was started, so
 * StopListening flushes only in that case. HasPreviouslyTrackedData is set when the user opts in
 * and cleared after a deletion request, which is refused while the user is still opted in.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using JetBrains.Annotations;
using Script.Preference;
using Studio.Application.Signals;
using Studio.PreferencesFramework;
using Unity.Services.Analytics;
using Unity.Services.Core;
using UnityEngine;
using Zenject;

namespace Script.Services
{
    public class UnityAnalyticsService : IInitializable, IDisposable
    {
        private readonly IUnityAnalyticsPreferences _unityAnalyticsPreferences;
        /// <summary>
        /// LazyInject resolves the analytics service on the first access to Value, so nothing is
        /// resolved until InitializeAsync or a handler needs it.
        /// </summary>
        private readonly LazyInject<IAnalyticsService> _baseUnityService;

        /// <summary>
        /// Source for the running InitializeAsync. StopListening cancels it, so a run still waiting
        /// on Unity Services ends without subscribing.
        /// </summary>
        private CancellationTokenSource _initializeCancellationTokenSource;
        private bool _listening;
        private readonly SignalBus _signalBus;

        public UnityAnalyticsService(IUnityAnalyticsPreferences unityAnalyticsPreferences, LazyInject<IAnalyticsService> baseUnityService,
            SignalBus signalBus)
        {
            _unityAnalyticsPreferences = unityAnalyticsPreferences;
            _baseUnityService = baseUnityService;
            _signalBus = signalBus;
        }

        /// <summary>
        /// Checks to ensure that we have explicit user consent (E.G., that they have enabled
        /// the preference indicating that their analytics data shall be tracked), and then
        /// calls the necessary methods to initiate analytics data collection.
        /// </summary>
        private async UniTaskVoid InitializeAsync(CancellationToken cancellationToken)
        {            
            // Ensure that Unity Services are initialized before doing any usage of the Unity Services,
            // mitigates the occasional timing issue that can occur when running in the Editor as cold start.
            await UnityServices.InitializeAsync();

            // A Dispose or a repeated Initialize during the wait ends this run here by throwing,
            // before it reads the preference or adds the change handler.
            if (cancellationToken.IsCancellationRequested)
                throw new TaskCanceledException();
            
            LogAnalyticsValue();
            
            // Handle initial preference value
            if (_unityAnalyticsPreferences.IsOptedIn.Value) 
            {
                _baseUnityService.Value.StartDataCollection();
                _listening = true;
            }

            // Handle later preference value changes
            _unityAnalyticsPreferences.IsOptedIn.ValueChanged += HandleIsOptedInChanged;           
        }

        /// <summary>
        /// The first parameter, the previous value, is ignored; only the new value decides whether
        /// collection starts or stops.
        /// </summary>
        private void HandleIsOptedInChanged(bool _, bool newValue)
        {
            if (newValue)    
            {
                _baseUnityService.Value.StartDataCollection();
                _unityAnalyticsPreferences.HasPreviouslyTrackedData.Value = true;
			}
            else             
                _baseUnityService.Value.StopDataCollection();

            _listening = newValue;
            LogAnalyticsValue();
        }

        private void StopListening()
        {
            // Pending events are flushed only when collection was running.
            if (_listening) 
                _baseUnityService.Value.Flush();

            _initializeCancellationTokenSource?.Cancel();
            _initializeCancellationTokenSource?.Dispose();
            _unityAnalyticsPreferences.IsOptedIn.ValueChanged -= HandleIsOptedInChanged;
            _listening = false;
        }

        private void HandleUnityAnalyticsDataDeletionRequestedSignal(UnityAnalyticsDataDeletionRequestedSignal signal)
        {
            // While the user is opted in, the request is only logged as an error and
            // HasPreviouslyTrackedData stays unchanged.
            if (_unityAnalyticsPreferences.IsOptedIn.Value)
            {
                Debug.LogError("Cannot delete data while opted in.");
                return;
            }
			
            _baseUnityService.Value.RequestDataDeletion();
            _unityAnalyticsPreferences.HasPreviouslyTrackedData.Value = false;
        }
        
        #region Zenject lifecycle
        public void Initialize()
        {
            // Cancelling the previous run and removing its handler first keeps a repeated
            // Initialize from subscribing HandleIsOptedInChanged twice.
            StopListening();
            var cancellationTokenSource = _initializeCancellationTokenSource = new CancellationTokenSource();
            InitializeAsync(cancellationTokenSource.Token).Forget();
            _signalBus.Subscribe<UnityAnalyticsDataDeletionRequestedSignal>(HandleUnityAnalyticsDataDeletionRequestedSignal);
        }
        
        public void Dispose()
        {
            StopListening();
            _signalBus.TryUnsubscribe<UnityAnalyticsDataDeletionRequestedSignal>(HandleUnityAnalyticsDataDeletionRequestedSignal);
        }
        #endregion

        private void LogAnalyticsValue() 
        {
            var isOptedIn = _unityAnalyticsPreferences.IsOptedIn.Value;
            Debug.Log($"Analytics is {(isOptedIn ? "" : "not ")}enabled. " +
                      $"Your Unity Analytics user ID is: {_baseUnityService.Value.GetAnalyticsUserID()}");
        }
    }
}
