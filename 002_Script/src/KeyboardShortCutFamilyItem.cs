using Studio.DataModel.Preferences.DataTypes;
using UnityEngine;

/// <summary>
/// A titled group of rows on the shortcut editor page, made from its prefab; rows are stacked below the header.
/// </summary>
public class KeyboardShortCutFamilyItem : MonoBehaviour
{
    public UILabel m_nameLabel;

    /// <summary>
    /// The header's height with all rows below it.
    /// </summary>
    public int TotalHeight { get; set; }

    public static KeyboardShortCutFamilyItem Instance(string familyName)
    {
        var item = Instantiate(Resources.Load("UI Elements/KeyboardShortcut/KeyboardShortCutFamilyItem") as GameObject)
            .GetComponent<KeyboardShortCutFamilyItem>();
        item.name = familyName;
        if (item.m_nameLabel != null)
        {
            item.m_nameLabel.text = familyName;
        }
        return item;
    }

    /// <summary>
    /// Adds a row for the command, showing keyString, below the rows already there.
    /// </summary>
    public KeyboardShortcutItem AddItem(KeyboardShortcutItemT command, string keyString)
    {
        var row = Instantiate(Resources.Load("UI Elements/KeyboardShortcut/KeyboardShortcutItem") as GameObject)
            .GetComponent<KeyboardShortcutItem>();
        row.name = command.ToString();
        var widget = GetComponent<UIWidget>();
        row.transform.SetParent(transform);
        row.transform.localScale = Vector3.one;
        row.transform.localPosition = new Vector3(0f, -widget.height, 0f);
        widget.height += row.GetComponent<UIWidget>().height;
        row.Command = command;
        if (row.m_commandLabel != null)
        {
            row.m_commandLabel.text = command.ToString();
        }
        row.UpdateKeyString(keyString);
        return row;
    }
}
