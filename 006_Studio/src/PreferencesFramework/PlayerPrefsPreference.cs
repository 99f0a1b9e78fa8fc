using System;
using Newtonsoft.Json;

namespace Studio.PreferencesFramework
{
    /// <summary>
    /// A setting kept in the player prefs under a fixed key, as JSON unless the owner gives its own
    /// text form; a key that was never written gives DefaultValue.
    /// </summary>
    public class PlayerPrefsPreference<T> : IPreference<T>
    {
        private readonly string _key;
        private readonly Func<T, string> _toText;
        private readonly Func<string, T> _fromText;
        private readonly PlayerPrefsPreferenceStorage _storage = new PlayerPrefsPreferenceStorage();

        public PlayerPrefsPreference(string key, T defaultValue, Func<T, string> toText = null, Func<string, T> fromText = null)
        {
            _key = key;
            DefaultValue = defaultValue;
            _toText = toText ?? (value => JsonConvert.SerializeObject(value));
            _fromText = fromText ?? (text => JsonConvert.DeserializeObject<T>(text));
        }

        public T DefaultValue { get; }

        public event Action<T, T> ValueChanged;

        public T Value
        {
            get
            {
                var stored = _storage.Read(_key);
                return stored == null ? DefaultValue : _fromText(stored);
            }
            set
            {
                var oldValue = Value;
                _storage.Write(_key, _toText(value));
                if (!Equals(oldValue, value))
                {
                    ValueChanged?.Invoke(oldValue, value);
                }
            }
        }

        public void SetValueWithoutNotify(T value)
        {
            _storage.Write(_key, _toText(value));
        }
    }
}
