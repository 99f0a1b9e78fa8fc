// Stand-in for UnityEngine.UIElements.PointerLeaveEvent: sent to the element itself only (no trickle-down, no bubbling).
namespace UnityEngine.UIElements
{
    public class PointerLeaveEvent : PointerEventBase<PointerLeaveEvent>
    {
        public override bool bubbles => false;

        public override bool tricklesDown => false;
    }
}
