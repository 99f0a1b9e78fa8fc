/*
 * Checks how the keyboard shortcut map is built when the build-mode scene starts. One test starts
 * from scratch under a Mac platform. The other starts from stored preferences that hold an older
 * map. Each test loads the first scene, then the build-mode scene, and reads the map from
 * KeyboardShortCutManager.current afterwards.
 */
using Studio.DataModel.Preferences.DataTypes;
using Studio.Tests.Editor;
using UnityEngine;
using Xunit;

namespace Studio.Tests.Shortcuts
{
    public class ShortcutMapStartTests
    {
        [Fact]
        public void AFirstRunOnAMacGetsTheMacDefaults()
        {
            // The platform is global state, so the previous value is kept here and restored in
            // finally; otherwise later tests would run as if on a Mac.
            var platform = UnityEngine.Application.platform;
            UnityEngine.Application.SetPlatform(RuntimePlatform.OSXPlayer);
            try
            {
                HostScene.LoadFirstScene(out _);
                EditorScene.LoadBuildMode();
            }
            finally
            {
                UnityEngine.Application.SetPlatform(platform);
            }

            var map = KeyboardShortCutManager.current.KeyStringToShortcutItemDic;
            Assert.Equal(KeyboardShortcutItemT.ZoomIn, map["cmd+equals"]);
            Assert.False(map.ContainsKey("ctrl+equals"));
            Assert.Equal(KeyboardShortcutItemT.Undo, map["cmd+z"]);
        }

        [Fact]
        public void AnOldStoredMapIsMigratedAndCommandsOnTwoKeysKeepOne()
        {
            HostScene.LoadFirstScene(out _, root =>
            {
                var stored = new global::Preferences();
                stored.KeyboardShortcutPref.KeyStringToShortcutItemDic["space"] = KeyboardShortcutItemT.MoveTool;
                stored.KeyboardShortcutPref.KeyStringToShortcutItemDic["ctrl+q"] = KeyboardShortcutItemT.RulerTool;
                stored.KeyboardShortcutPref.KeyStringToShortcutItemDic["alt+q"] = KeyboardShortcutItemT.RulerTool;
                stored.SaveAll();
            });
            var preferences = EditorScene.LoadBuildMode().Resolve<global::Preferences>();

            var map = KeyboardShortCutManager.current.KeyStringToShortcutItemDic;
            // The stored space binding to MoveTool is not kept: after the build-mode start, space
            // gives ForceReleaseBrick.
            Assert.Equal(KeyboardShortcutItemT.ForceReleaseBrick, map["space"]);
            Assert.Equal(KeyboardShortcutItemT.SelectAllParts, map["ctrl+a"]);
            // Exclusive or: exactly one of the two keys that were both bound to RulerTool
            // survives, without fixing which one.
            Assert.True(map.ContainsKey("ctrl+q") ^ map.ContainsKey("alt+q"));
            // An UpdateDate of 1 is what the preferences report once the old map has been
            // migrated.
            Assert.Equal(1, preferences.KeyboardShortcutPref.UpdateDate);
        }
    }
}
