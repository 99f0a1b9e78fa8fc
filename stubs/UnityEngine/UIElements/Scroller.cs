// Stand-in for UnityEngine.UIElements.Scroller: a scroll bar value with its range.
using System;

namespace UnityEngine.UIElements
{
    /// <summary>
    /// Value is never clamped here, unlike Unity's Scroller, which keeps it within its range.
    /// </summary>
    public class Scroller : VisualElement
    {
        float _value;

        public event Action<float> valueChanged;

        public float value
        {
            get => _value;
            set
            {
                if (value == _value)
                {
                    return;
                }
                _value = value;
                valueChanged?.Invoke(_value);
            }
        }
    }
}
