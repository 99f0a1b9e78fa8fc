/*
 * Loads the build-mode scene with a backend and fires feature signals through the SignalBus until
 * a feedback prompt appears in the panel. It then rates the prompt and checks the thank-you text
 * and the analytics report. It also checks that the prompt is stored as confirmed.
 */
using Script.PriviNex.Analytics;
using Script.Preference;
using Studio.Application.RuntimeInfo.DataTypes;
using Studio.Application.Signals;
using Studio.Tests.BFF;
using Studio.Tests.Editor;
using Studio.Tests.Startup;
using Studio.UI.Services;
using UnityEngine.UIElements;
using Xunit;
using Zenject;

namespace Studio.Tests.Tracking
{
    /// <summary>
    /// The feedback prompts the build-mode scene joins, from the stand-in backend's list.
    /// </summary>
    public class FeedbackNotificationTests
    {
        [Fact]
        public void APromptAppearsAfterItsFeaturesUsesAndItsRatingIsReportedOnce()
        {
            using var backend = BackendStandIn.Start();
            var container = EditorScene.Load(out _);
            var panel = container.Resolve<IViewRootFactory>().Panel;
            var signalBus = container.Resolve<SignalBus>();

            // The home-screen prompt needs two uses of the home screen.
            signalBus.Fire(new FeatureTagActivatedSignal(StudioFeatureTag.Ldd_Feature_Universal_Home_Screen));
            signalBus.Fire(new FeatureTagActivatedSignal(StudioFeatureTag.Ldd_Feature_Universal_Home_Screen));
            // The view is added to the panel later, so frames run until the panel contains it.
            EditorScene.RunFramesUntil(() => panel.Q("FeedbackNotificationView") != null);
            var view = panel.Q("FeedbackNotificationView");
            Assert.Equal("How do you like the home screen?", view.Q<Label>("TitleLabel").text);
            // Star1 picks a rating of one, which is the last value in the report line checked
            // below.
            StartupScene.Click(view.Q("Star1"));
            StartupScene.Click(view.Q("ConfirmButton"));

            Assert.Equal("Thank you!", view.Q<Label>("TitleLabel").text);
            Assert.Contains("FeedbackNotificationSubmitted: home-screen-rating Ldd_Feature_Universal_Home_Screen 1",
                ((StudioAnalyticsService)container.Resolve<IStudioAnalyticsService>()).Reports);
            // Being marked confirmed in the preferences is what keeps this rating from being
            // reported again.
            Assert.True(container.Resolve<IFeedbackNotificationPreferences>().IsFeedbackNotificationConfirmed("home-screen-rating"));
        }
    }
}
