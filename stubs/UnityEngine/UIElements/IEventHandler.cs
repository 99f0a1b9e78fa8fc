// Stand-in for UnityEngine.UIElements.IEventHandler: something events are sent to.
namespace UnityEngine.UIElements
{
    public interface IEventHandler
    {
        void SendEvent(EventBase e);

        void HandleEvent(EventBase evt);
    }
}
