// Stand-in for UnityEngine.UIElements.NavigationSubmitEvent: the submit key (Enter) on the focused element.
namespace UnityEngine.UIElements
{
    public class NavigationSubmitEvent : EventBase<NavigationSubmitEvent>
    {
    }
}
