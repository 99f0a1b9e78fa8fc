/*
 * Checks that the program-wide Preferences survive a restart. Restart prepares the host for the
 * same root, reloads scene 0, destroys the UnityConfiguration object and runs a frame. It then
 * returns the new scene container, whose Preferences is built from what was stored. The first test
 * changes settings in several sections, checks their change events and SaveAll, then checks the
 * reloaded values. The second shows that assigning BLStudioConfig stores it without SaveAll, while
 * an unsaved layout change is lost.
 */
using Studio.Connectivity;
using Studio.Host;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using Zenject;

namespace Studio.Tests.Preferences
{
    public class ProgramPreferencesTests
    {
        private static DiContainer Restart(string root)
        {
            StudioHost.Prepare(root);
            SceneManager.LoadScene(0);
            UnityEngine.Object.DestroyImmediate(UnityEngine.Object.FindObjectOfType<UnityConfiguration>());
            PlayerLoopStandIn.RunFrame();
            return Object.FindObjectOfType<SceneContext>().Container;
        }

        [Fact]
        public void SettingsAreStoredReadBackAtTheNextStartAndChangesReported()
        {
            // A fresh root starts as a first run.
            var preferences = HostScene.LoadFirstScene(out var root).Resolve<global::Preferences>();
            Assert.True(preferences.BLStudioConfig.IsTheFirstRun);
            ToolModeT? reportedTool = null;
            preferences.BLStudioConfig.onChangedToolMode += mode => reportedTool = mode;
            Color? reportedColor = null;
            preferences.Appearance.BackGroundColor.ValueChanged += (_, color) => reportedColor = color;
            var styleChanges = 0;
            preferences.LayoutInfo.onBuildingPalettePanelStyleChanged += () => styleChanges++;

            preferences.BLStudioConfig.ToolMode = ToolModeT.Ruler;
            preferences.BLStudioConfig.IsTheFirstRun = false;
            preferences.BLStudioConfig.UseAxleSnapIn = false;
            preferences.Appearance.BackGroundColor.Value = new Color(0.25f, 0.5f, 0.75f, 1f);
            preferences.LayoutInfo.IsUseVerticalBuildingPalette = true;
            preferences.HomeScreenConfig.Filter_SortType = 3;
            preferences.RecentlyOpenedModels.RecentlyOpenedModelPathList.Add("/models/house.io");
            preferences.SaveAll();

            Assert.Equal(ToolModeT.Ruler, reportedTool);
            Assert.Equal(new Color(0.25f, 0.5f, 0.75f, 1f), reportedColor);
            // Exactly one style-change event, from switching to the vertical building palette.
            Assert.Equal(1, styleChanges);

            // Loading the first scene with another root is again a first run, so the saved values
            // belong to the first root only.
            Assert.True(HostScene.LoadFirstScene(out _).Resolve<global::Preferences>().BLStudioConfig.IsTheFirstRun);
            var container = Restart(root);
            var restarted = container.Resolve<global::Preferences>();
            Assert.NotSame(preferences, restarted);
            // After the restart, Preferences.Instance is the new object, not the one the test
            // changed.
            Assert.Same(restarted, global::Preferences.Instance);
            Assert.Equal(ToolModeT.Ruler, restarted.BLStudioConfig.ToolMode);
            Assert.False(restarted.BLStudioConfig.IsTheFirstRun);
            // UseAxleSnapIn is read back through IConnectivityPreferences, so that service
            // reflects the stored config.
            Assert.False(container.Resolve<IConnectivityPreferences>().UseAxleSnapIn);
            Assert.Equal(new Color(0.25f, 0.5f, 0.75f, 1f), restarted.Appearance.BackGroundColor.Value);
            Assert.True(restarted.LayoutInfo.IsUseVerticalBuildingPalette);
            Assert.Equal(3, restarted.HomeScreenConfig.Filter_SortType);
            Assert.Equal(new[] { "/models/house.io" }, restarted.RecentlyOpenedModels.RecentlyOpenedModelPathList);
        }

        [Fact]
        public void SettingBLStudioConfigStoresItAtOnceSoACrashIsSeenAtTheNextStart()
        {
            var preferences = HostScene.LoadFirstScene(out var root).Resolve<global::Preferences>();

            preferences.BLStudioConfig.IsCrashed = true;
            // Assigning the config to itself runs the setter, which stores it at once. No SaveAll
            // is called in this test.
            preferences.BLStudioConfig = preferences.BLStudioConfig;
            preferences.LayoutInfo.IsRightPanelMinimized = true;

            HostScene.LoadFirstScene(out _);
            var restarted = Restart(root).Resolve<global::Preferences>();
            Assert.True(restarted.BLStudioConfig.IsCrashed);
            // The layout change was never saved, so after the restart it reads back as false.
            Assert.False(restarted.LayoutInfo.IsRightPanelMinimized);
        }
    }
}
