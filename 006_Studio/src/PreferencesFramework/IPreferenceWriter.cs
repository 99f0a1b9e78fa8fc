/*
 * Writes a preference value as a string under a key.
 */
namespace Studio.PreferencesFramework
{
    public interface IPreferenceWriter
    {
        void Write(string key, string value);
    }
}
