/*
 * Checks that the Add to Palette menu item lists the two palettes made here, then a divider with
 * empty text, then New Palette..., whose value matches its text.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Studio.Tests.Widgets
{
    public class AddToPaletteMenuTests
    {
        [Fact]
        public void MenuListsUserPalettesThenDividerAndNewPalette()
        {
            var container = HostScene.LoadFirstScene(out _);
            // Resolving BucketLibrary creates it before the palette database is used.
            container.Resolve<BucketLibrary>();
            var palettes = container.Resolve<PaletteDataBase>();
            palettes.createNewPalette("Castle");
            palettes.createNewPalette("Space");
            global::Preferences.Instance.BLStudioConfig.DefaultPalette = "Castle";
            var item = new GameObject("Add to Palette");
            var menu = item.AddComponent<SBMenuItem_Style4>();
            item.AddComponent<AddToFolder>();
            // The menu fills its sub-items during this frame.
            PlayerLoopStandIn.RunFrame();

            Assert.Equal(new[] { "Castle", "Space", "", "New Palette..." }, menu.subItems.Select(i => i.Text));
            Assert.True(menu.subItems[2].IsDivider);
            Assert.Equal("New Palette...", menu.subItems[3].Value);
        }
    }
}
