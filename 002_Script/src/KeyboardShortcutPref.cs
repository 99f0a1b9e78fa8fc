using System.Collections.Generic;
using Studio.DataModel.Preferences.DataTypes;

/// <summary>
/// The user's keyboard shortcuts (key string such as "shift+ctrl+s" to command) and the migration
/// level of that map, which the shortcut manager raises as it adds newer default bindings.
/// </summary>
public class KeyboardShortcutPref
{
    public Dictionary<string, KeyboardShortcutItemT> KeyStringToShortcutItemDic { get; set; } = new Dictionary<string, KeyboardShortcutItemT>();

    public int UpdateDate { get; set; }
}
