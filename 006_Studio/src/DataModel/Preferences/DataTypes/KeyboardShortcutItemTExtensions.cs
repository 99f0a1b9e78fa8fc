/*
 * Answers two membership questions about shortcut commands, using two fixed hash sets built once
 * per process. IsStaticShortcut checks the set of fixed commands. IsHandledBySystemMenubar checks
 * the set of commands the menu bar handles. A command can appear in both sets: Undo, Redo, Cut,
 * Copy and Paste do. Any command not listed returns false from the matching check.
 */
using System.Collections.Generic;

namespace Studio.DataModel.Preferences.DataTypes
{
    /// <summary>
    /// Rules on shortcut commands: which are fixed (the user cannot take their keys) and which the
    /// Mac menu bar handles itself.
    /// </summary>
    public static class KeyboardShortcutItemTExtensions
    {
        /// <summary>
        /// The commands whose keys are fixed. None is included so that an empty entry also counts
        /// as fixed.
        /// </summary>
        private static readonly HashSet<KeyboardShortcutItemT> s_StaticShortcuts = new HashSet<KeyboardShortcutItemT>
        {
            KeyboardShortcutItemT.None,
            KeyboardShortcutItemT.Escape,
            KeyboardShortcutItemT.Undo,
            KeyboardShortcutItemT.Redo,
            KeyboardShortcutItemT.Cut,
            KeyboardShortcutItemT.Copy,
            KeyboardShortcutItemT.Paste,
            KeyboardShortcutItemT.Delete,
            KeyboardShortcutItemT.Delete_Alternative,
            KeyboardShortcutItemT.etc_Esc,
            KeyboardShortcutItemT.edit_Undo,
            KeyboardShortcutItemT.edit_Redo,
            KeyboardShortcutItemT.edit_Cut,
            KeyboardShortcutItemT.edit_Copy,
            KeyboardShortcutItemT.file_Paste,
            KeyboardShortcutItemT.object_Delete,
        };

        /// <summary>
        /// The commands the system menu bar handles: file commands, the edit commands and
        /// Preferences. Nothing here checks the platform, so the answer is the same everywhere.
        /// </summary>
        private static readonly HashSet<KeyboardShortcutItemT> s_SystemMenubarShortcuts = new HashSet<KeyboardShortcutItemT>
        {
            KeyboardShortcutItemT.New,
            KeyboardShortcutItemT.Open,
            KeyboardShortcutItemT.Save,
            KeyboardShortcutItemT.SaveAs,
            KeyboardShortcutItemT.Exit,
            KeyboardShortcutItemT.Undo,
            KeyboardShortcutItemT.Redo,
            KeyboardShortcutItemT.Cut,
            KeyboardShortcutItemT.Copy,
            KeyboardShortcutItemT.Paste,
            KeyboardShortcutItemT.Preferences,
        };

        /// <summary>
        /// True for the fixed commands, and for None.
        /// </summary>
        public static bool IsStaticShortcut(this KeyboardShortcutItemT item)
        {
            return s_StaticShortcuts.Contains(item);
        }

        public static bool IsHandledBySystemMenubar(this KeyboardShortcutItemT item)
        {
            // A hash lookup that returns false for every command not in the set above.
            return s_SystemMenubarShortcuts.Contains(item);
        }
    }
}
