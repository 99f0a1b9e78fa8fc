// Stand-in for UnityEngine.UIElements.BaseField<T>: a labelled value; setting a new value sends ChangeEvent<T>.
using System.Collections.Generic;

namespace UnityEngine.UIElements
{
    public abstract class BaseField<TValueType> : VisualElement, INotifyValueChanged<TValueType>
    {
        TValueType _value;

        protected BaseField(string label)
        {
            this.label = label;
            focusable = true;
        }

        /// <summary>
        /// This label is only a stored string; no Label element is created, unlike Unity's field.
        /// </summary>
        public string label { get; set; }

        public virtual TValueType value
        {
            get => _value;
            set
            {
                if (EqualityComparer<TValueType>.Default.Equals(_value, value))
                {
                    return;
                }

                var previous = _value;
                SetValueWithoutNotify(value);
                using (var evt = ChangeEvent<TValueType>.GetPooled(previous, _value))
                {
                    evt.target = this;
                    SendEvent(evt);
                }
            }
        }

        public virtual void SetValueWithoutNotify(TValueType newValue) => _value = newValue;
    }
}
