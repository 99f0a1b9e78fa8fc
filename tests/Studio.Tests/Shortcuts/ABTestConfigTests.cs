/*
 * Checks how an A/B tester type is drawn and kept. With ratio A at 1, the first draw gives A, and
 * that result is saved. A new Preferences instance, as at the next start, keeps A for the same
 * version date, even though the ratios now give only B and the overwrite method is NewTest. Only a
 * changed version date draws again, which now gives B.
 */
using UnityEngine;
using Xunit;

namespace Studio.Tests.Shortcuts
{
    public class ABTestConfigTests
    {
        [Fact]
        public void TesterIsDrawnOncePerTestAndKeptAtTheNextStart()
        {
            HostScene.LoadFirstScene(out _);
            var config = ScriptableObject.CreateInstance<RuntimeTestConfig>();
            config.enableABTest_Thumbnail = true;
            config.abTest_ratio_A = 1f;
            config.abTest_ratio_B = 0f;
            config.abTest_VersionDate_Str = "2.1.0_1";
            var preferences = global::Preferences.Instance;

            preferences.ABTestConfig.AssignTesterType(config);
            Assert.Equal(Script.Preference.ABTestConfig.TesterTypeT.A, preferences.ABTestConfig.TesterType);
            preferences.SaveAll();

            // The same test keeps the draw; a new test (another version date) draws again.
            config.abTest_ratio_A = 0f;
            config.abTest_ratio_B = 1f;
            config.abTest_OverwriteMethod = RuntimeTestConfig.ABTestOverwriteMethodT.NewTest;
            // Constructed fresh, as at the next start, so its tester type must come from what
            // SaveAll stored.
            var restarted = new global::Preferences();
            restarted.ABTestConfig.AssignTesterType(config);
            Assert.Equal(Script.Preference.ABTestConfig.TesterTypeT.A, restarted.ABTestConfig.TesterType);
            // A different version date counts as a new test, so the next call draws again.
            config.abTest_VersionDate_Str = "2.1.0_2";
            restarted.ABTestConfig.AssignTesterType(config);
            Assert.Equal(Script.Preference.ABTestConfig.TesterTypeT.B, restarted.ABTestConfig.TesterType);
        }
    }
}
