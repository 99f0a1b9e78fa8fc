using Script.Services;
using Studio.DataModel.Preferences.DataTypes;
using UnityEngine;

/// <summary>
/// One row of the shortcut editor page: a command and the key bound to it. A click on the row makes it take the
/// next key pressed (with the modifiers held) and hand it to the page; Backspace or Delete removes the row's key.
/// </summary>
public class KeyboardShortcutItem : MonoBehaviour
{
    /// <summary>
    /// The row waiting for a key, if any.
    /// </summary>
    private static KeyboardShortcutItem s_waitingRow;

    public UILabel m_commandLabel;

    public UILabel m_keyStringLabel;

    public KeyboardShortcutItemT Command { get; set; }

    public string KeyString { get; private set; } = "";

    /// <summary>
    /// The row's offset below the top of its family.
    /// </summary>
    public int Y_Pos { get; set; }

    public void UpdateKeyString(string keyString)
    {
        KeyString = keyString;
        if (m_keyStringLabel != null)
        {
            m_keyStringLabel.text = keyString;
        }
    }

    private void OnClick()
    {
        if (s_waitingRow == null)
        {
            KeyboardShortCutManager.onKey += HandleKey;
        }

        s_waitingRow = this;
    }

    private static void HandleKey(KeyCode key)
    {
        // A modifier alone waits for the key it goes with.
        if (key is KeyCode.LeftShift or KeyCode.RightShift or KeyCode.LeftControl or KeyCode.RightControl
            or KeyCode.LeftAlt or KeyCode.RightAlt or KeyCode.LeftCommand or KeyCode.RightCommand)
        {
            return;
        }

        KeyboardShortCutManager.IsKeyHandled = true;
        KeyboardShortCutManager.onKey -= HandleKey;
        var row = s_waitingRow;
        s_waitingRow = null;
        var page = Preferences_Input.Current;
        if (key == KeyCode.Backspace || key == KeyCode.Delete)
        {
            page.RemoveShortcut(row.Command, row.KeyString);
            return;
        }

        var keyString = KeyboardShortcutsMapService.Instance.GetShortcutString(key,
            KeyboardShortCutManager.IsCommand, KeyboardShortCutManager.IsShift, KeyboardShortCutManager.IsAlt, KeyboardShortCutManager.IsCtrl);
        if (page.UpdateShortcut(row.Command, row.KeyString, keyString))
        {
            row.UpdateKeyString(keyString);
        }
    }

    private void OnDestroy()
    {
        if (s_waitingRow == this)
        {
            s_waitingRow = null;
            KeyboardShortCutManager.onKey -= HandleKey;
        }
    }
}
