/*
 * Keeps a persistent component that, once the SDK has initialized, runs the screen service's
 * orientation check every frame. It also relays authentication replies and view-closed notices to
 * event subscribers.
 */
using UnityEngine;

namespace LEGO.IntegrationSDK.Utils
{
    public class AsyncProcessor : MonoBehaviour
    {
        public delegate void OnAppDidBecomeActive();

        public delegate void OnAuth(string reponse);

        public delegate void OnViewClosed();

        /// <summary>
        /// Static, so every instance shares it. It stays null until InitScreenService runs, which
        /// keeps Update idle.
        /// </summary>
        private static ScreenService _screenService;
        private bool _nativeBrowserViewOpened;

        public event OnAuth OnAuthEvent;

        public event OnViewClosed OnViewClosedEvent;

        public event OnAppDidBecomeActive OnAppDidBecomeActiveEvent;

        private void Awake()
        {
            DontDestroyOnLoad(this);

            // If initialization has already completed, the OnInitializeDone setter runs
            // InitScreenService at once instead of storing it.
            LEGORoot.OnInitializeDone += InitScreenService;
        }

        public void InitScreenService()
        {
            _screenService = LEGORoot.screenService;
        }

        // Update is called once per frame
        private void Update()
        {
            if (_screenService != null)
            {
                _screenService.Update();
            }
        }

        public void OnAuthReply(string response)
        {
            if (OnAuthEvent != null)
            {
                OnAuthEvent(response);
            }

            // OnAuthEvent subscribers persist. The app-became-active subscribers run once and are
            // then removed, so each must subscribe again before the next reply.
            if (OnAppDidBecomeActiveEvent != null)
            {
                OnAppDidBecomeActiveEvent();
                OnAppDidBecomeActiveEvent = null;
            }

            LEGODebugLogger.LegoDebug(LogCategory.Info, "OnAuthReply = " + response);
        }

        public void OnNativeViewClosed(string response)
        {
            LEGODebugLogger.LegoDebug(LogCategory.Info, "OnNativeViewClosed");
            if (OnViewClosedEvent != null)
            {
                OnViewClosedEvent();
            }
        }

        private void OnApplicationPause(bool pause)
        {
        }

        private void OnApplicationFocus(bool hasFocus)
        {
        }
    }
}
