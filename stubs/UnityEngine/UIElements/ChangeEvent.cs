// Stand-in for UnityEngine.UIElements.ChangeEvent<T>: a field's value changed.
namespace UnityEngine.UIElements
{
    /// <summary>
    /// Each GetPooled call builds a new event and Dispose returns nothing, whereas UIElements
    /// reuses events from a pool that Dispose releases them to.
    /// </summary>
    public class ChangeEvent<T> : EventBase<ChangeEvent<T>>
    {
        public T previousValue { get; protected set; }

        public T newValue { get; protected set; }

        public static ChangeEvent<T> GetPooled(T previousValue, T newValue)
        {
            var e = GetPooled();
            e.previousValue = previousValue;
            e.newValue = newValue;
            return e;
        }
    }
}
