/*
 * Tests drive the colour finder through its UI Toolkit elements. Each test loads a scene, opens
 * the finder by clearing IsHide, then sets toggles, family radio buttons or the search field and
 * reads which tiles are shown. A handler on onColorSelected records the pick, and IsHide
 * afterwards shows whether picking closed the finder. The second test reaches the finder through a
 * rebound keyboard shortcut in the editor scene and checks that the pick becomes the palette
 * colour in the preferences.
 */
using System.Collections.Generic;
using System.Linq;
using Script.PartnerTool.UI.ColorFinderOfficialColors;
using Script.Services;
using Script.UI_Script.Toolkit;
using Studio.DataModel.Preferences.DataTypes;
using Studio.Tests.Editor;
using Studio.Tests.Startup;
using Studio.UI.Services;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;

namespace Studio.Tests.Palettes
{
    /// <summary>
    /// The official colour finder over the test colour table (LDraw/Data): Black, Bright Red,
    /// Transparent and the legacy Bright Blue.
    /// </summary>
    public class ColorFinderTests
    {
        [Fact]
        public void ColourIsFoundByFamilyLegacyToggleAndSearchAndPicked()
        {
            var container = PaletteScene.Load(out _);
            var finder = container.Resolve<IColorFinder>();
            // Starts at -1, so the later check for 47 can pass only if onColorSelected actually
            // fired.
            var picked = -1;
            finder.onColorSelected += tile => picked = tile.LDrawColorCode;
            finder.IsHide = false;
            var view = ((ViewRootFactory)container.Resolve<IViewRootFactory>()).Panel;
            // Tiles are hidden by their display style, not removed, so only tiles whose display is
            // Flex count as shown. ToList takes the query's results before filtering.
            IEnumerable<string> Shown() => view.Query<ColorFinderColorTile>().ToList()
                .Where(t => t.style.display == DisplayStyle.Flex).Select(t => t.Q<Label>("ColorName").text);

            // With the legacy toggle off and the All family selected, the legacy Bright Blue tile
            // is filtered out.
            Assert.Equal(new[] { "Black", "Bright Red", "Transparent" }, Shown());
            view.Q<Toggle>("ShowLegacyToggle").value = true;
            Assert.Contains("Bright Blue (legacy)", Shown());
            // The family filter applies together with the legacy toggle, so only Bright Red
            // remains even though legacy colours are now allowed.
            view.Q<RadioButton>("ColorFamilyRed").value = true;
            Assert.Equal(new[] { "Bright Red" }, Shown());

            view.Q<RadioButton>("ColorFamilyAll").value = true;
            var search = view.Q<TextField>("SearchField");
            // With the All family selected, "trans" matches only Transparent. Return therefore
            // picks that tile, which reports code 47, and the finder hides itself.
            search.value = "trans";
            using (var enter = KeyDownEvent.GetPooled('\n', KeyCode.Return, EventModifiers.None))
            {
                // The key event is targeted at the search field itself, where Return is handled.
                enter.target = search;
                search.SendEvent(enter);
            }

            Assert.Equal(47, picked);
            Assert.True(finder.IsHide);
        }

        [Fact]
        public void ThePaletteColourKeyOpensTheFinderWhosePickBecomesThePaletteColour()
        {
            var container = EditorScene.Open("house.ldr", out _);
            var shortcuts = KeyboardShortCutManager.current;
            // Copies the current shortcut map and binds "k" to the building palette's colour
            // picker, so the K key queued next opens the finder.
            shortcuts.UpdateShortcut(new Dictionary<string, KeyboardShortcutItemT>(shortcuts.KeyStringToShortcutItemDic) { ["k"] = KeyboardShortcutItemT.ColorPickerForBuildingPalette });

            // A raw KeyDown is queued and one frame is run, so the shortcut manager handles it as
            // it would real input.
            Event.QueueStandIn(new Event { rawType = EventType.KeyDown, keyCode = KeyCode.K });
            PlayerLoopStandIn.RunFrame();
            Assert.False(container.Resolve<IColorFinder>().IsHide);
            var view = ((ViewRootFactory)container.Resolve<IViewRootFactory>()).Panel;
            StartupScene.Click(view.Query<ColorFinderColorTile>().ToList().First(t => t.Q<Label>("ColorName").text == "Black"));

            // Clicking Black's tile stores its code, 0, as PaletteColorCode in BLStudioConfig.
            Assert.Equal(0, container.Resolve<global::Preferences>().BLStudioConfig.PaletteColorCode);
        }

        [Fact]
        public void SearchMatchingSeveralColoursPicksNone()
        {
            var container = PaletteScene.Load(out _);
            var finder = container.Resolve<IColorFinder>();
            var picked = false;
            finder.onColorSelected += _ => picked = true;
            finder.IsHide = false;
            var search = ((ViewRootFactory)container.Resolve<IViewRootFactory>()).Panel.Q<TextField>("SearchField");

            // "b" matches both Black and Bright Red. With more than one match, Return picks
            // nothing and the finder stays open.
            search.value = "b";
            using (var enter = KeyDownEvent.GetPooled('\n', KeyCode.Return, EventModifiers.None))
            {
                enter.target = search;
                search.SendEvent(enter);
            }

            Assert.False(picked);
            Assert.False(finder.IsHide);
        }
    }
}
