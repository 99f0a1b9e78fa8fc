// Stand-in for UnityEngine.UIElements.TemplateContainer: the element a cloned VisualTreeAsset sits in.
namespace UnityEngine.UIElements
{
    public class TemplateContainer : BindableElement
    {
    }
}
