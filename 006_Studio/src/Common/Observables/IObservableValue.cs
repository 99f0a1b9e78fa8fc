using System;

namespace Studio.Common.Observables
{
    /// <summary>
    /// A value that reports its changes.
    /// </summary>
    public interface IObservableValue<T>
    {
        /// <summary>
        /// Setting a different value raises ValueChanged with the old and the new value.
        /// </summary>
        T Value { get; set; }

        event Action<T, T> ValueChanged;

        void SetValueWithoutNotify(T value);
    }
}
