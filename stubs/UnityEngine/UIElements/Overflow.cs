// Stand-in for UnityEngine.UIElements.Overflow: whether content outside an element's box shows.
namespace UnityEngine.UIElements
{
    public enum Overflow
    {
        Visible,
        Hidden
    }
}
