// Stand-in for UnityEngine.UIElements.GeometryChangedEvent: an element's layout rectangle changed (no bubbling).
namespace UnityEngine.UIElements
{
    public class GeometryChangedEvent : EventBase<GeometryChangedEvent>
    {
        public override bool bubbles => false;

        public override bool tricklesDown => false;
    }
}
