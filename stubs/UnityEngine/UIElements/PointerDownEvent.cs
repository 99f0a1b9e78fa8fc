// Stand-in for UnityEngine.UIElements.PointerDownEvent.
namespace UnityEngine.UIElements
{
    public class PointerDownEvent : PointerEventBase<PointerDownEvent>
    {
    }
}
