/*
 * Holds a value and raises ValueChanged with the previous and new values when the setter changes
 * it. The default equality comparer decides whether the value changed, so setting an equal value
 * does nothing. SetValueWithoutNotify skips both the comparison and the event.
 */
using System;
using System.Collections.Generic;

namespace Studio.Common.Observables
{
    public class ObservableValue<T> : IObservableValue<T>
    {
        private T _value;

        public ObservableValue(T initialValue = default)
        {
            _value = initialValue;
        }

        public event Action<T, T> ValueChanged;

        public T Value
        {
            get => _value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(_value, value))
                {
                    return;
                }

                var previous = _value;
                _value = value;
                ValueChanged?.Invoke(previous, value);
            }
        }

        public void SetValueWithoutNotify(T value)
        {
            _value = value;
        }
    }
}
