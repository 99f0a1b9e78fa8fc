/*
 * Checks the keyboard shortcut map service. It reads a stored user map when the scene starts, and
 * fixed shortcuts win over user entries on the same key. It picks up later edits to the user map
 * only after KeyboardShortcutsUpdatedSignal is fired. Which commands count as fixed is checked
 * through IsStaticShortcut.
 */
using Script.Services;
using Studio.Application.Signals;
using Studio.DataModel.Preferences.DataTypes;
using UnityEngine;
using Xunit;
using Zenject;

namespace Studio.Tests.Shortcuts
{
    public class KeyboardShortcutsMapServiceTests
    {
        [Fact]
        public void StoredMapIsReadBackAtTheNextStartBesideTheFixedShortcuts()
        {
            // The setup action saves preferences before the container resolves the map service, so
            // the service sees them as stored from an earlier run.
            var container = HostScene.LoadFirstScene(out _, root =>
            {
                var stored = new global::Preferences();
                stored.KeyboardShortcutPref.KeyStringToShortcutItemDic["shift+ctrl+q"] = KeyboardShortcutItemT.ToggleBrickId;
                // A user entry on a fixed shortcut's key is ignored: the fixed one wins.
                stored.KeyboardShortcutPref.KeyStringToShortcutItemDic["ctrl+z"] = KeyboardShortcutItemT.Copy;
                stored.SaveAll();
            });
            var map = container.Resolve<IKeyboardShortcutsMapService>();

            // In these calls the second flag goes with shift, the third with alt and the fourth
            // with ctrl, as the expected key strings show; the first flag is false throughout.
            Assert.Equal("shift+ctrl+q", map.GetShortcutString(KeyCode.Q, false, true, false, true));
            Assert.True(map.TryGetKeyboardShortcutItem(out var item, KeyCode.Q, false, true, false, true));
            Assert.Equal(KeyboardShortcutItemT.ToggleBrickId, item);
            // The stored ctrl+z → Copy entry lost: the fixed Undo binding is still returned.
            Assert.True(map.TryGetKeyboardShortcutItem(out item, KeyCode.Z, false, false, false, true));
            Assert.Equal(KeyboardShortcutItemT.Undo, item);
            Assert.True(map.TryGetShortcutString(KeyboardShortcutItemT.Undo, out var keyString));
            Assert.Equal("ctrl+z", keyString);
            // A command without a key gives false and an empty string, not null.
            Assert.False(map.TryGetShortcutString(KeyboardShortcutItemT.RulerTool, out keyString));
            Assert.Equal(string.Empty, keyString);
        }

        [Fact]
        public void MapFollowsTheUserMapWhenItsChangeIsAnnounced()
        {
            var container = HostScene.LoadFirstScene(out _);
            var map = container.Resolve<IKeyboardShortcutsMapService>();
            var userMap = container.Resolve<global::Preferences>().KeyboardShortcutPref.KeyStringToShortcutItemDic;

            userMap["alt+r"] = KeyboardShortcutItemT.RulerTool;
            // Editing the dictionary alone does not change the map.
            Assert.False(map.TryGetKeyboardShortcutItem(out _, KeyCode.R, false, false, true, false));
            // Firing the signal makes the service re-read the user map.
            container.Resolve<SignalBus>().Fire<KeyboardShortcutsUpdatedSignal>();

            Assert.True(map.TryGetKeyboardShortcutItem(out var item, KeyCode.R, false, false, true, false));
            Assert.Equal(KeyboardShortcutItemT.RulerTool, item);
        }

        [Fact]
        public void FixedShortcutsAreTheEditCommandsAndNone()
        {
            // None counts as fixed just like the edit commands, while Save and MoveTool can be
            // changed by the user.
            Assert.True(KeyboardShortcutItemT.Undo.IsStaticShortcut());
            Assert.True(KeyboardShortcutItemT.None.IsStaticShortcut());
            Assert.False(KeyboardShortcutItemT.Save.IsStaticShortcut());
            Assert.False(KeyboardShortcutItemT.MoveTool.IsStaticShortcut());
        }
    }
}
