// Stand-in for UnityEngine.UIElements.BindableElement.
namespace UnityEngine.UIElements
{
    public class BindableElement : VisualElement
    {
    }
}
