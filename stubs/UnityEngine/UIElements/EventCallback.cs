// Stand-in for UnityEngine.UIElements.EventCallback<TEventType>.
namespace UnityEngine.UIElements
{
    public delegate void EventCallback<in TEventType>(TEventType evt);
}
