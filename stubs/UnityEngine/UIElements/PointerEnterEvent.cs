// Stand-in for UnityEngine.UIElements.PointerEnterEvent: sent to the element itself only (no trickle-down, no bubbling).
namespace UnityEngine.UIElements
{
    public class PointerEnterEvent : PointerEventBase<PointerEnterEvent>
    {
        public override bool bubbles => false;

        public override bool tricklesDown => false;
    }
}
