/*
 * Drives the analytics consent dialog, seeding the view from three stored preferences. Submitting
 * stores the opt-in choice, marks the dialog as shown and, when deletion was asked for, fires a
 * data-deletion signal. Closing sets a flag that WaitUntilClosed polls.
 */
#nullable enable
using Cysharp.Threading.Tasks;
using Script.Preference;
using Script.UI_Script.Toolkit.Views;
using Studio.Application.Signals;
using Zenject;

namespace Script.UI_Script.Toolkit.Controllers
{
    public class UnityAnalyticsConsentController : IUnityAnalyticsConsentController
    {
        private readonly IUnityAnalyticsConsentView _view;
        private readonly IUnityAnalyticsPreferences _unityAnalyticsPreferences;
        private readonly SignalBus _signalBus;

        /// <summary>
        /// Set once by the view's Closed event and never reset, so WaitUntilClosed returns
        /// immediately afterwards.
        /// </summary>
        private bool _isClosed;
        
        public UnityAnalyticsConsentController(IUnityAnalyticsConsentView view, IUnityAnalyticsPreferences unityAnalyticsPreferences, SignalBus signalBus)
        {
            _view = view;
            _unityAnalyticsPreferences = unityAnalyticsPreferences;
            _signalBus = signalBus;
            
            _view.Submitted += HandleViewSubmitted;
            _view.Closed += HandleViewClosed;
            
            _view.Data = new IUnityAnalyticsConsentView.InitializationData
            {
                IsOptedIn = _unityAnalyticsPreferences.IsOptedIn.Value,
                HasPreviouslyConfirmed = _unityAnalyticsPreferences.HasDisplayedOptInDialog.Value,
                HasPreviouslyTrackedData = _unityAnalyticsPreferences.HasPreviouslyTrackedData.Value
            };
        }

        /// <summary>
        /// Polls the flag, yielding one player-loop step per check, until the view reports it has
        /// closed.
        /// </summary>
        public async UniTask WaitUntilClosed()
        {
            while (!_isClosed)
            {
                await UniTask.Yield();
            }
        }
        
        private void HandleViewClosed()
        {
            _isClosed = true;
        }

        private void HandleViewSubmitted(IUnityAnalyticsConsentView.Result result)
        {
            _unityAnalyticsPreferences.IsOptedIn.Value = result.IsOptedIn;
            // Recorded on every submission, so the next dialog shows HasPreviouslyConfirmed as
            // true.
            _unityAnalyticsPreferences.HasDisplayedOptInDialog.Value = true;
            
            // Deletion is only signalled here; the opt-in value is stored whether or not deletion
            // was requested.
            if (result.DeleteData)
            {
                _signalBus.Fire<UnityAnalyticsDataDeletionRequestedSignal>();
            }
        }
    }
}
