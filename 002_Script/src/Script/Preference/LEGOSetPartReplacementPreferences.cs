/*
 * Maps a key to its chosen replacement in an in-process dictionary; nothing is saved, so every run
 * starts empty. SetValue reports each change twice, once before it is stored and once after, each
 * time with the key, old value and new value.
 */
using System;
using System.Collections.Generic;

namespace Script.Preference
{
    /// <summary>
    /// The replacement chosen for each missing part, kept in memory for this run only.
    /// </summary>
    public class LEGOSetPartReplacementPreferences : ILEGOSetPartReplacementPreferences
    {
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        public event ILEGOSetPartReplacementPreferences.ChangeCallback ValueChanging;
        public event ILEGOSetPartReplacementPreferences.ChangeCallback ValueChanged;

        public bool TryGetValue(String key, out String value)
        {
            return _values.TryGetValue(key, out value);
        }

        public void SetValue(String key, String value)
        {
            // A key not set yet leaves oldValue null, so listeners see null on a first write.
            // Setting the same value again still raises both events.
            _values.TryGetValue(key, out var oldValue);
            ValueChanging?.Invoke(key, oldValue, value);
            _values[key] = value;
            ValueChanged?.Invoke(key, oldValue, value);
        }
    }
}
