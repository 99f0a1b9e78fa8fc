/*
 * Tests the shortcut page of the preferences window. OpenPage loads the build-mode scene, opens
 * preferences by its menu command, clicks the Input tab and returns the page. Edits made through
 * UpdateShortcut, RemoveShortcut or key capture change only the page and its rows. OnHandleOkay
 * passes them to the manager's map, and closing without saving drops them. KeyOf looks up a
 * command's key in the manager and returns "" when there is none; Row finds the single row shown
 * for a command.
 */
using System.Linq;
using Studio.DataModel.Preferences.DataTypes;
using Studio.Tests.Editor;
using UnityEngine;
using Xunit;

namespace Studio.Tests.Shortcuts
{
    public class ShortcutEditorPageTests
    {
        /// <summary>
        /// The build-mode scene with the preferences window opened by its menu command, on the shortcut page (the home
        /// screen, which keeps keys from the editor, not shown).
        /// </summary>
        private static Preferences_Input OpenPage(out PreferencesWindow window)
        {
            EditorScene.Load(out _, false);
            MenuHandler.Current.HandlePreferences();
            PlayerLoopStandIn.RunFrame();
            window = PreferencesWindow.Current;
            // Each click is followed by a frame, so the page it opens is set up before it is used.
            UICamera.Notify(window.transform.Find("Contents/TabBar/Input").gameObject, "OnClick", null);
            PlayerLoopStandIn.RunFrame();
            return Preferences_Input.Current;
        }

        private static string KeyOf(KeyboardShortcutItemT item) =>
            KeyboardShortCutManager.current.KeyStringToShortcutItemDic.FirstOrDefault(p => p.Value == item).Key ?? "";

        private static KeyboardShortcutItem Row(KeyboardShortcutItemT item) =>
            Object.FindObjectsOfType<KeyboardShortcutItem>().Single(r => r.Command == item);

        [Fact]
        public void AChangedKeyReachesTheShortcutsOnOk()
        {
            var page = OpenPage(out var window);
            var old = KeyOf(KeyboardShortcutItemT.RulerTool);

            Assert.True(page.UpdateShortcut(KeyboardShortcutItemT.RulerTool, old, "alt+q"));
            // The change is accepted, but the manager does not see it before OK.
            Assert.False(KeyboardShortCutManager.current.KeyStringToShortcutItemDic.ContainsKey("alt+q"));

            window.OnHandleOkay();
            Assert.Equal(KeyboardShortcutItemT.RulerTool, KeyboardShortCutManager.current.KeyStringToShortcutItemDic["alt+q"]);
            Assert.Equal("alt+q", KeyOf(KeyboardShortcutItemT.RulerTool));
        }

        [Fact]
        public void AClickedRowTakesTheNextKeyPressedAndBackspaceRemovesIt()
        {
            OpenPage(out var window);
            var row = Row(KeyboardShortcutItemT.Preferences);

            // Clicking a row makes it take the next key pressed. Alt is held during that frame, so
            // the captured key becomes "alt+p".
            UICamera.Notify(row.gameObject, "OnClick", null);
            Input.SetKey(KeyCode.LeftAlt, true);
            Event.QueueStandIn(new Event { rawType = EventType.KeyDown, keyCode = KeyCode.P });
            PlayerLoopStandIn.RunFrame();
            Input.SetKey(KeyCode.LeftAlt, false);
            Assert.Equal("alt+p", row.KeyString);
            UICamera.Notify(Row(KeyboardShortcutItemT.MoveTool).gameObject, "OnClick", null);
            // Backspace while the MoveTool row is waiting for a key removes that row's key.
            Event.QueueStandIn(new Event { rawType = EventType.KeyDown, keyCode = KeyCode.Backspace });
            PlayerLoopStandIn.RunFrame();

            window.OnHandleOkay();
            Assert.Equal(KeyboardShortcutItemT.Preferences, KeyboardShortCutManager.current.KeyStringToShortcutItemDic["alt+p"]);
            Assert.Equal("", KeyOf(KeyboardShortcutItemT.MoveTool));
        }

        [Fact]
        public void AKeyOfAFixedShortcutIsRefused()
        {
            var page = OpenPage(out _);
            var old = KeyOf(KeyboardShortcutItemT.RulerTool);

            // A fixed shortcut's key is refused. The warning names the command that owns it, and
            // the row keeps its old key.
            Assert.False(page.UpdateShortcut(KeyboardShortcutItemT.RulerTool, old, "ctrl+z"));
            Assert.Contains("Undo", page.m_warningLabel.text);
            Assert.Equal(old, Row(KeyboardShortcutItemT.RulerTool).KeyString);
        }

        [Fact]
        public void AKeyOfAnotherCommandIsTakenWithAWarning()
        {
            var page = OpenPage(out var window);
            var moveKey = KeyOf(KeyboardShortcutItemT.MoveTool);
            Assert.NotEqual("", moveKey);

            // Taking another command's key succeeds: the warning names the former owner, and that
            // owner's row is cleared at once.
            Assert.True(page.UpdateShortcut(KeyboardShortcutItemT.RulerTool, KeyOf(KeyboardShortcutItemT.RulerTool), moveKey));
            Assert.Contains("was in use by MoveTool", page.m_warningLabel.text);
            Assert.Equal("", Row(KeyboardShortcutItemT.MoveTool).KeyString);

            window.OnHandleOkay();
            // After OK, the key belongs to RulerTool and MoveTool has none.
            Assert.Equal(KeyboardShortcutItemT.RulerTool, KeyboardShortCutManager.current.KeyStringToShortcutItemDic[moveKey]);
            Assert.Equal("", KeyOf(KeyboardShortcutItemT.MoveTool));
        }

        [Fact]
        public void ARemovedKeyIsFreedOnOk()
        {
            var page = OpenPage(out var window);
            var old = KeyOf(KeyboardShortcutItemT.MoveTool);

            // Removing a key empties the row at once, and the manager frees the key on OK.
            Assert.True(page.RemoveShortcut(KeyboardShortcutItemT.MoveTool, old));
            Assert.Equal("", Row(KeyboardShortcutItemT.MoveTool).KeyString);

            window.OnHandleOkay();
            Assert.False(KeyboardShortCutManager.current.KeyStringToShortcutItemDic.ContainsKey(old));
            Assert.Equal("", KeyOf(KeyboardShortcutItemT.MoveTool));
        }

        [Fact]
        public void ResetPutsBackTheDefaultsOnOk()
        {
            var page = OpenPage(out var window);
            page.UpdateShortcut(KeyboardShortcutItemT.RulerTool, KeyOf(KeyboardShortcutItemT.RulerTool), "alt+q");

            // The reset button is clicked after an edit, so the defaults must replace the edited
            // map once OK is pressed.
            UICamera.Notify(page.m_setToDefaultButton.gameObject, "OnClick", null);
            window.OnHandleOkay();

            Assert.Equal(KeyboardShortCutManager.current.DefaultKeyStringToShortcutItemDic,
                KeyboardShortCutManager.current.KeyStringToShortcutItemDic);
        }

        [Fact]
        public void ClosingWithoutSavingDropsTheChange()
        {
            var page = OpenPage(out var window);
            var old = KeyOf(KeyboardShortcutItemT.RulerTool);
            page.UpdateShortcut(KeyboardShortcutItemT.RulerTool, old, "alt+q");

            window.OnHandleClose();
            // Closing asks whether to save; answering false discards the edits. The frame that
            // follows lets the window close.
            Object.FindObjectOfType<SaveNoCancelMessageDialog>().Submit(false);
            PlayerLoopStandIn.RunFrame();

            Assert.Null(PreferencesWindow.Current);
            Assert.Equal(old, KeyOf(KeyboardShortcutItemT.RulerTool));
            Assert.False(KeyboardShortCutManager.current.KeyStringToShortcutItemDic.ContainsKey("alt+q"));
        }
    }
}
