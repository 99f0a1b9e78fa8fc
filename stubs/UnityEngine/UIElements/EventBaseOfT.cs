// Stand-in for UnityEngine.UIElements.EventBase<T>: GetPooled hands out a fresh event (no pool).
namespace UnityEngine.UIElements
{
    public abstract class EventBase<T> : EventBase where T : EventBase<T>, new()
    {
        public static T GetPooled() => new T();
    }
}
