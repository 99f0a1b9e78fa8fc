// Stand-in for UnityEngine.UIElements.EventCallback<TEventType, TCallbackArgs>.
namespace UnityEngine.UIElements
{
    public delegate void EventCallback<in TEventType, in TCallbackArgs>(TEventType evt, TCallbackArgs userArgs);
}
