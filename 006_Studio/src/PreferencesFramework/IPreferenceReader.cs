namespace Studio.PreferencesFramework
{
    public interface IPreferenceReader
    {
        /// <summary>
        /// The stored value, or null when the key has none.
        /// </summary>
        string Read(string key);
    }
}
