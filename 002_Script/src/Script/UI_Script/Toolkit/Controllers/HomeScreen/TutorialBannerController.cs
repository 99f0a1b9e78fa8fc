/*
 * Keeps the home-screen tutorial banner in step with a stored preference. Activate hides the
 * banner at once if the user dismissed it earlier, then subscribes to its two buttons, and
 * Deactivate removes those subscriptions. A dismissal sets the preference to false before hiding
 * the banner, so the banner stays hidden on later activations. The launch button only raises
 * LaunchTutorial for whoever listens.
 */
using System;
using Script.Preference;
using Script.UI_Script.Toolkit.Views.HomeScreen;

namespace Script.UI_Script.Toolkit.Controllers.HomeScreen
{
    /// <summary>
    /// Shows the banner until the user dismisses it for good; its button asks for the tutorial.
    /// </summary>
    public class TutorialBannerController : ITutorialBannerController
    {
        private readonly ITutorialBannerViewComponent _viewComponent;
        private readonly ITutorialBannerPreferences _preferences;

        public TutorialBannerController(ITutorialBannerViewComponent viewComponent, ITutorialBannerPreferences preferences)
        {
            _viewComponent = viewComponent;
            _preferences = preferences;
        }

        public event Action LaunchTutorial;

        public void Activate()
        {
            // The handlers are attached even when the banner starts dismissed, so Deactivate
            // always has matching subscriptions to remove.
            if (!_preferences.ShowBanner.Value)
            {
                _viewComponent.Dismiss();
            }

            _viewComponent.LaunchTutorialButtonPressed += HandleLaunchTutorialButtonPressed;
            _viewComponent.DismissButtonPressed += HandleDismissButtonPressed;
        }

        public void Deactivate()
        {
            _viewComponent.LaunchTutorialButtonPressed -= HandleLaunchTutorialButtonPressed;
            _viewComponent.DismissButtonPressed -= HandleDismissButtonPressed;
        }

        private void HandleLaunchTutorialButtonPressed()
        {
            LaunchTutorial?.Invoke();
        }

        private void HandleDismissButtonPressed()
        {
            _preferences.ShowBanner.Value = false;
            _viewComponent.Dismiss();
        }
    }
}
