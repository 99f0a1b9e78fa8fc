/*
 * Checks that the recent-parts window opens with build mode when its hidden preference is false.
 * It must show two recently used parts in a grid of six cells, then save the hidden state and
 * clear RecentWidget.Current when it is closed.
 */
using System.Linq;
using Studio.PreferencesFramework.PreferenceTypes;
using Studio.Tests.Editor;
using Studio.Tests.LDraw;
using UnityEngine;
using Xunit;

namespace Studio.Tests.Widgets
{
    public class RecentWidgetTests
    {
        [Fact]
        public void RecentPartsWindowOpensWithTheEditorAndListsTheRecentlyUsedParts()
        {
            LDrawScene.Load(out _);
            // A user who left the window shown.
            var isHidden = ScriptableObject.CreateInstance<BoolPreference>();
            // The preference is found by this name.
            isHidden.name = "RecentWidgetPreferences_isHidden";
            isHidden.Value = false;
            EditorScene.LoadBuildMode();
            var widget = RecentWidget.Current;
            Assert.NotNull(widget);

            // Items added after the window exists appear in the next frame, in the order they were
            // added.
            BucketLibrary.Instance.Recent.AddItem(new BucketItem { ModelFileName = "box4.dat", ColorCode = 4 });
            BucketLibrary.Instance.Recent.AddItem(new BucketItem { ModelFileName = "3003.dat", ColorCode = 1 });
            PlayerLoopStandIn.RunFrame();

            // The 240 x 160 cells' panel holds three by two cells of 80.
            var cells = widget.m_Grid.GetChildList().Select(c => c.GetComponent<BrickTexture_Recent>()).ToList();
            Assert.Equal(6, cells.Count);
            Assert.Equal(new[] { "box4.dat", "3003.dat", null, null, null, null }, cells.Select(c => c.BucketItem?.ModelFileName));
            // Closing takes effect on the next frame.
            widget.Close();
            PlayerLoopStandIn.RunFrame();
            Assert.True(global::Preferences.Instance.RecentWidgetConfig.IsHide);
            Assert.Null(RecentWidget.Current);
        }
    }
}
