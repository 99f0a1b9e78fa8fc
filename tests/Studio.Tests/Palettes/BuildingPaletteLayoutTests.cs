using UI_Script.BuildingPalette;
using UnityEngine;
using Xunit;

namespace Studio.Tests.Palettes
{
    public class BuildingPaletteLayoutTests
    {
        [Fact]
        public void PaletteLayoutFollowsTheVerticalPaletteSetting()
        {
            var container = PaletteScene.Load(out _);
            var horizontal = new GameObject("BuildingPalette_h");
            var vertical = new GameObject("BuildingPalette_v");
            var controller = new GameObject("BuildingPaletteLayout").AddComponent<BuildingPaletteLayoutController>();
            // The serialized fields, as the scene sets them.
            typeof(BuildingPaletteLayoutController).GetField("_paletteHorizontal", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(controller, horizontal);
            typeof(BuildingPaletteLayoutController).GetField("_paletteVertical", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(controller, vertical);
            var insert = new GameObject("Insert").AddComponent<BuildingPalettePanel_Insert>();
            insert.SearchKeyword = "brick";

            // The controller is injected before the flag changes, so the change happens while it
            // holds the preferences.
            container.Inject(controller);
            // The flag is flipped rather than set, so a change takes place whatever its starting
            // value.
            container.Resolve<global::Preferences>().LayoutInfo.IsUseVerticalBuildingPalette = !container.Resolve<global::Preferences>().LayoutInfo.IsUseVerticalBuildingPalette;

            var isVertical = container.Resolve<global::Preferences>().LayoutInfo.IsUseVerticalBuildingPalette;
            // Exactly one of the two palette objects is active, matching the new flag, and the
            // insert's search keyword has been emptied.
            Assert.Equal((isVertical, !isVertical), (vertical.activeSelf, horizontal.activeSelf));
            Assert.Equal("", insert.SearchKeyword);
        }
    }
}
