// Stand-in for UnityEngine.UIElements.PointerMoveEvent.
namespace UnityEngine.UIElements
{
    public class PointerMoveEvent : PointerEventBase<PointerMoveEvent>
    {
    }
}
