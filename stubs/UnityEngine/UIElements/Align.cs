// Stand-in for UnityEngine.UIElements.Align: how children are aligned across the layout direction.
namespace UnityEngine.UIElements
{
    public enum Align
    {
        Auto,
        FlexStart,
        Center,
        FlexEnd,
        Stretch
    }
}
