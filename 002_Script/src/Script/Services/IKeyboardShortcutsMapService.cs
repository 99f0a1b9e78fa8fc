/*
 * Maps keyboard shortcut items to display strings and back. It offers a static string-to-item
 * dictionary, lookup of an item's shortcut string, formatting of a key plus Command/Shift/Alt/Ctrl
 * flags as a string, and resolving such a key combination to an item.
 */
using System.Collections.Generic;
using Studio.DataModel.Preferences.DataTypes;
using UnityEngine;

namespace Script.Services
{
    public interface IKeyboardShortcutsMapService
    {
        IReadOnlyDictionary<string, KeyboardShortcutItemT> StaticKeyStringToShortcutItemDic { get; }
        
        bool TryGetShortcutString(KeyboardShortcutItemT item, out string shortcutString);
        
        string GetShortcutString(KeyCode keycode,
            bool isCommandKeyPressed,
            bool isShiftKeyPressed,
            bool isAltKeyPressed,
            bool isCtrlKeyPressed);

        bool TryGetKeyboardShortcutItem(out KeyboardShortcutItemT item,
            KeyCode keycode,
            bool isCommandKeyPressed,
            bool isShiftKeyPressed,
            bool isAltKeyPressed,
            bool isCtrlKeyPressed);
    }
}
