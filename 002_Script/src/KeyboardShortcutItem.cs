using Studio.DataModel.Preferences.DataTypes;
using UnityEngine;

/// <summary>
/// One row of the shortcut editor page: a command and the key bound to it.
/// </summary>
public class KeyboardShortcutItem : MonoBehaviour
{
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
}
