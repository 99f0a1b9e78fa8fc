/*
 * Checks the palette category tab bar. On its first frame it hides the third tab and checks the
 * tab matching the saved BL mode. A click on the first tab switches the mode to Shape. Choosing
 * Reset to default in that tab's menu rewrites the saved custom order.
 */
using UnityEngine;
using Xunit;

namespace Studio.Tests.Widgets
{
    public class PaletteCategoryTabTests
    {
        [Fact]
        public void TabsFollowAndSetThePaletteModeAndShapeMenuResetsItsCustomOrder()
        {
            var container = HostScene.LoadFirstScene(out _);
            container.Resolve<BucketLibrary>();
            var castle = container.Resolve<PaletteDataBase>().createNewPalette("Castle");
            // A palette without coloured bricks; the third tab is expected to be hidden below.
            castle.RootBucket.IsHavingColoredBricks = false;
            var preferences = global::Preferences.Instance;
            preferences.BLStudioConfig.DefaultPalette = "Castle";
            preferences.BLStudioConfig.BuildingPaletteMode = BuildingPaletteMode.BL;
            // LoadAll reads the order back from PlayerPrefs before the tab bar exists.
            PlayerPrefs.SetString("Preferences.BucketLibrary_CustomOrderConfig", "3:1,5:2:0");
            preferences.LoadAll();
            var bar = new GameObject("Category Tabbar");
            var tabs = bar.AddComponent<SBTabControl>();
            for (int i = 0; i < 3; ++i)
            {
                var tab = new GameObject("Tab" + i);
                tab.transform.SetParent(bar.transform);
                tabs.m_tabButtonList.Add(tab.AddComponent<SBButton>());
                tab.AddComponent<SBPopupListRoot>();
            }
            bar.AddComponent<BottomPanel_Category_Tabbar>().tabControl = tabs;
            PlayerLoopStandIn.RunFrame();

            Assert.False(tabs.m_tabButtonList[2].gameObject.activeSelf);
            // BL mode checks the second tab.
            Assert.True(tabs.m_tabButtonList[1].IsChecked);
            UICamera.Notify(tabs.m_tabButtonList[0].gameObject, "OnClick", null);
            Assert.Equal(BuildingPaletteMode.Shape, preferences.BLStudioConfig.BuildingPaletteMode);
            var reset = new GameObject("Reset to default").AddComponent<SBMenuItem>();
            reset.OriginalText = "Reset to default";
            // Expected to keep only the first comma-separated entry of the saved order.
            tabs.m_tabButtonList[0].GetComponent<SBPopupListRoot>().Select(reset);

            Assert.Equal("3:1", preferences.BucketLibrary_CustomOrderConfig.ToString());
        }
    }
}
