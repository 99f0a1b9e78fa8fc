// Stand-in for UnityEngine.UIElements.IManipulator.
namespace UnityEngine.UIElements
{
    public interface IManipulator
    {
        VisualElement target { get; set; }
    }
}
