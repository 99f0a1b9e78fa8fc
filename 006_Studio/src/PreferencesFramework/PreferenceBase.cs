using System;
using Newtonsoft.Json;
using UnityEngine;

namespace Studio.PreferencesFramework
{
    /// <summary>
    /// A setting asset whose value is kept in the player prefs under its key (the asset's name when
    /// no key is set), as JSON; reading a key that was never written gives DefaultValue.
    /// </summary>
    public abstract class PreferenceBase<T> : ScriptableObject, IPreference<T>
    {
        [SerializeField]
        private string _key;

        [SerializeField]
        private T _defaultValue;

        private readonly PlayerPrefsPreferenceStorage _storage = new PlayerPrefsPreferenceStorage();

        public string Key => string.IsNullOrEmpty(_key) ? name : _key;

        public virtual T DefaultValue => _defaultValue;

        public event Action<T, T> ValueChanged;

        public T Value
        {
            get
            {
                var stored = _storage.Read(Key);
                return stored == null ? DefaultValue : JsonConvert.DeserializeObject<T>(stored);
            }
            set
            {
                var oldValue = Value;
                _storage.Write(Key, JsonConvert.SerializeObject(value));
                if (!Equals(oldValue, value))
                {
                    ValueChanged?.Invoke(oldValue, value);
                }
            }
        }

        public void SetValueWithoutNotify(T value)
        {
            _storage.Write(Key, JsonConvert.SerializeObject(value));
        }
    }
}
