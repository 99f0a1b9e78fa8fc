// Stand-in for UnityEngine.UIElements.DisplayStyle.
namespace UnityEngine.UIElements
{
    public enum DisplayStyle
    {
        Flex,
        None
    }
}
