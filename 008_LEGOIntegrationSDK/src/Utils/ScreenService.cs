/*
 * Controls and watches the device screen orientation through Unity's Screen settings. Callers can
 * lock to one orientation or allow all four through auto-rotation, save the current orientation
 * and auto-rotate flags and put them back later, and subscribe to a change event. The event comes
 * from Update, which AsyncProcessor calls every frame once the SDK has initialized; Update
 * compares Screen.orientation with the value seen last time.
 */
using UnityEngine;

namespace LEGO.IntegrationSDK.Utils
{
    public class ScreenService
    {
        public delegate void OnOrientationChanged();

        private ScreenOrientationStatus _screenOrientationStatus;

        public event OnOrientationChanged OnOrientationChangedEvent;

        /// <summary>
        /// Starts at the enum's default value, so the first Update raises the event unless
        /// Screen.orientation already equals that default.
        /// </summary>
        private ScreenOrientation _lastScreenOrientation;
        private ScreenOrientation _currentScreenOrientation;

        /// <summary>
        /// Within this class only LockOrientationTo and EnableAutoRotation set this. IsPortrait and
        /// IsLandscape read Screen.orientation directly instead.
        /// </summary>
        public ScreenOrientation CurrentOrientation { get; set; }

        public bool IsPortrait
        {
            get
            {
                if (Screen.orientation == ScreenOrientation.Portrait ||
                    Screen.orientation == ScreenOrientation.PortraitUpsideDown)
                {
                    return true;
                }

                return false;
            }
        }

        public bool IsLandscape
        {
            get
            {
                if (Screen.orientation == ScreenOrientation.LandscapeLeft ||
                    Screen.orientation == ScreenOrientation.LandscapeRight)
                {
                    return true;
                }

                return false;
            }
        }

        public void LockOrientationTo(ScreenOrientation screenOrientation)
        {
            // Every auto-rotate flag is turned off before the lock, so the screen holds the given
            // orientation.
            ChangeAll(false);
            Screen.orientation = screenOrientation;
            CurrentOrientation = screenOrientation;
        }

        public void EnableAutoRotation()
        {
            ChangeAll(true);
            Screen.orientation = ScreenOrientation.AutoRotation;
            CurrentOrientation = ScreenOrientation.AutoRotation;
        }

        private void ChangeAll(bool value)
        {
            Screen.autorotateToLandscapeLeft = value;
            Screen.autorotateToLandscapeRight = value;
            Screen.autorotateToPortrait = value;
            Screen.autorotateToPortraitUpsideDown = value;
        }

        public void CacheScreenOrientation()
        {
            // Overwrites any earlier snapshot. Pair it with RestoreCachedScreenOrientation around
            // a temporary lock.
            _screenOrientationStatus = new ScreenOrientationStatus();
            _screenOrientationStatus.currentOrientation = Screen.orientation;
            _screenOrientationStatus.autorotateToLandscapeLeft = Screen.autorotateToLandscapeLeft;
            _screenOrientationStatus.autorotateToLandscapeRight = Screen.autorotateToLandscapeRight;
            _screenOrientationStatus.autorotateToPortrait = Screen.autorotateToPortrait;
            _screenOrientationStatus.autorotateToPortraitUpsideDown = Screen.autorotateToPortraitUpsideDown;
        }

        public void RestoreCachedScreenOrientation()
        {
            // Without a prior CacheScreenOrientation, nothing is changed.
            if (_screenOrientationStatus != null)
            {
                Screen.autorotateToLandscapeLeft = _screenOrientationStatus.autorotateToLandscapeLeft;
                Screen.autorotateToLandscapeRight = _screenOrientationStatus.autorotateToLandscapeRight;
                Screen.autorotateToPortrait = _screenOrientationStatus.autorotateToPortrait;
                Screen.autorotateToPortraitUpsideDown = _screenOrientationStatus.autorotateToPortraitUpsideDown;

                // If any flag comes back true, auto-rotation is restored instead of the saved
                // orientation. For example, a saved Portrait with only autorotateToPortrait on
                // yields AutoRotation; only with all four off is the saved orientation reapplied.
                if (Screen.autorotateToLandscapeLeft || Screen.autorotateToLandscapeRight ||
                    Screen.autorotateToPortrait || Screen.autorotateToPortraitUpsideDown)
                {
                    Screen.orientation = ScreenOrientation.AutoRotation;
                }
                else
                {
                    Screen.orientation = _screenOrientationStatus.currentOrientation;
                }

                LEGODebugLogger.LegoDebug(LogCategory.Info,
                    "autorotateToLandscapeLeft = " + Screen.autorotateToLandscapeLeft);
                LEGODebugLogger.LegoDebug(LogCategory.Info,
                    "autorotateToLandscapeRight = " + Screen.autorotateToLandscapeRight);
                LEGODebugLogger.LegoDebug(LogCategory.Info, "autorotateToPortrait = " + Screen.autorotateToPortrait);
                LEGODebugLogger.LegoDebug(LogCategory.Info,
                    "autorotateToPortraitUpsideDown = " + Screen.autorotateToPortraitUpsideDown);
                LEGODebugLogger.LegoDebug(LogCategory.Info, "orientation = " + Screen.orientation);
            }
        }

        public void Update()
        {
            _currentScreenOrientation = Screen.orientation;

            // The event fires before the stored value is updated, and fires once per change
            // however many frames that change lasts.
            if (_lastScreenOrientation != _currentScreenOrientation)
            {
                if (OnOrientationChangedEvent != null)
                {
                    OnOrientationChangedEvent();
                }

                _lastScreenOrientation = _currentScreenOrientation;
            }
        }

        /// <summary>
        /// Snapshot of the four auto-rotate flags and the orientation, taken by
        /// CacheScreenOrientation.
        /// </summary>
        class ScreenOrientationStatus
        {
            public bool autorotateToLandscapeLeft;
            public bool autorotateToLandscapeRight;
            public bool autorotateToPortrait;
            public bool autorotateToPortraitUpsideDown;
            public ScreenOrientation currentOrientation;
        }
    }
}
