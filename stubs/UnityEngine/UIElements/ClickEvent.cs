// Stand-in for UnityEngine.UIElements.ClickEvent.
namespace UnityEngine.UIElements
{
    public class ClickEvent : PointerEventBase<ClickEvent>
    {
    }
}
