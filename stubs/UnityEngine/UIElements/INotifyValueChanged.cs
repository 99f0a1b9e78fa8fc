// Stand-in for UnityEngine.UIElements.INotifyValueChanged<T>.
namespace UnityEngine.UIElements
{
    public interface INotifyValueChanged<T>
    {
        T value { get; set; }

        void SetValueWithoutNotify(T newValue);
    }
}
