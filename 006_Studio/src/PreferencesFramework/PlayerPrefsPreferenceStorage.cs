using UnityEngine;

namespace Studio.PreferencesFramework
{
    /// <summary>
    /// Reads and writes preferences as strings in the player prefs.
    /// </summary>
    public class PlayerPrefsPreferenceStorage : IPreferenceReader, IPreferenceWriter
    {
        public string Read(string key)
        {
            return PlayerPrefs.HasKey(key) ? PlayerPrefs.GetString(key) : null;
        }

        public void Write(string key, string value)
        {
            PlayerPrefs.SetString(key, value);
            PlayerPrefs.Save();
        }
    }
}
