using System;
using System.Collections.Generic;
using Studio.DataModel.Preferences.DataTypes;
using UnityEngine;

namespace Script.Services
{
    /// <summary>
    /// The shortcuts that ship with the program and that the user's map starts from: key strings
    /// such as "ctrl+z" and their commands.
    /// </summary>
    public class StaticKeyboardShortcutsScriptableObject : ScriptableObject
    {
        [Serializable]
        public class KeyboardShortcutPair
        {
            public string KeyString;
            public KeyboardShortcutItemT KeyboardShortcutItem;
        }

        public List<KeyboardShortcutPair> KeyboardShortcutsList = new List<KeyboardShortcutPair>();
    }
}
