using System;

namespace Studio.PreferencesFramework
{
    /// <summary>
    /// One stored setting; ValueChanged gets the old and the new value.
    /// </summary>
    public interface IPreference<T>
    {
        T Value { get; set; }

        T DefaultValue { get; }

        event Action<T, T> ValueChanged;

        /// <summary>
        /// Stores the value without raising ValueChanged.
        /// </summary>
        void SetValueWithoutNotify(T value);
    }
}
